/*
 * Folder button that opens its data through ModeratorStudiesWindow.Instance, then runs the base
 * click handling.
 */
using Assets.Scripts.CL.UI;

namespace CL.UI
{
    public class StudyModeratorFolder : Assets.Scripts.CL.StudyGroupGUI
    {
        public override void OnClick()
        {
            ModeratorStudiesWindow.Instance.OpenFolder(data);
            base.OnClick();
        }
    }
}
