/*
 * Binds the generic clickable groups list to study tag data.
 */
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;

namespace CL.Studies
{
	public class StudyTagClickableGroupsView : TabClickableGroupsListView<StudyTagData, StudyTagGroupGUI>
	{
	}
}
