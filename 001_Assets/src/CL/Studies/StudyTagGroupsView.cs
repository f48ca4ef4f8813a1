/*
 * List view pairing StudyTagData with StudyTagGroupGUI rows.
 */
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;

namespace CL.Studies
{
    public class StudyTagGroupsView : TabGroupsListView<StudyTagData, StudyTagGroupGUI>
    {
    }
}
