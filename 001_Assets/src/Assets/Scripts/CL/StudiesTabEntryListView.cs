/*
 * Binds studies tab entry data to StudyUnitGUI rows, adding no behavior.
 */
using Assets.Scripts.CL.UI;
using CL.UI;

namespace Assets.Scripts.CL
{
    public class StudiesTabEntryListView : UnitsOfGroupListView<StudiesTabEntryData, StudyUnitGUI>
    {
    }
}
