/*
 * List view pairing TabGroupData with StudyGroupGUI rows.
 */
namespace Assets.Scripts.CL.UI
{
    public class StudyGroupsListView : TabGroupsListView<TabGroupData, StudyGroupGUI>
    {

    }

}
