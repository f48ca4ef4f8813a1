/*
 * List view that binds maquette entry data to MaquetteUnitGUI elements.
 */
using CL.Studies;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class MaquettesListView : Assets.Scripts.CL.ListViews.ListWithViewElementsSetter<StudiesTabEntryData, MaquetteUnitGUI>
    {
    }
}
