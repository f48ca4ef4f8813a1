/*
 * Abstract group GUI typed for study tag data.
 */
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;

namespace CL.Studies
{
	public abstract class StudyTagGroupGUI : TabGroupGUI<StudyTagData>
	{
	}
}
