/*
 * Makes the generic tab list view concrete for TabGroupData entries drawn by StudyGroupGUI, adding
 * nothing.
 */
using CL.UI;

namespace Assets.Scripts.CL.UI
{
	public class StudyClickableGroupsListView : TabClickableGroupsListView<TabGroupData, StudyGroupGUI>
	{
	}
}
