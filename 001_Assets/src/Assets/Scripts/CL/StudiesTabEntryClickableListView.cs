/*
 * Binds the generic clickable unit list to study tab entries, shown through StudyUnitGUI.
 */
using Assets.Scripts.CL.UI;

namespace Assets.Scripts.CL
{
    public class StudiesTabEntryClickableListView : UnitsOfGroupClickableListView<StudiesTabEntryData, StudyUnitGUI>
    {
    }
}
