/*
 * Opens this button's group in the enter-window controller, then runs the base click handling.
 */
using Assets.Scripts.CL;

namespace CL.UI
{
    public class StudyGroupAtEnterWindow : StudyGroupGUI
    {
        public override void OnClick()
        {
            StudiesTabControllerAtEnterWindow.Instance.OpenGroup(data.Id);
            base.OnClick();
        }
    }
}
