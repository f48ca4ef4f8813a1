/*
 * Opens this button's group in the work-panel controller, then runs the base click handling.
 */
using Assets.Scripts.CL;

namespace CL.UI
{
    public class StudyGroupAtWorkPanel : StudyGroupGUI
    {
        public override void OnClick()
        {
            StudiesTabControllerAtWorkPanel.Instance.OpenGroup(data.Id);
            base.OnClick();
        }
    }
}
