/*
 * Lists DlcAsSubjectData items, each drawn through a DlcAsSubjectGUI element.
 */
using Assets.Scripts.CL;
using Assets.Scripts.CL.ListViews;

namespace CL.Tags
{
	public class DlcsView : ListWithViewElementsSetter<DlcAsSubjectData, DlcAsSubjectGUI>
	{
	}
}
