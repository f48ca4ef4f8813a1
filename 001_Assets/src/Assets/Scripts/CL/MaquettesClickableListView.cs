/*
 * Clickable list of study tab entries shown as MaquetteUnitGUI elements, adding nothing further.
 */
using Assets.Scripts.CL.UI;
using CL.Studies;

namespace Assets.Scripts.CL
{
    public class MaquettesClickableListView : UnitsOfGroupClickableListView<StudiesTabEntryData, MaquetteUnitGUI>
    {

    }
}
