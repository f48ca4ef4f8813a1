/*
 * Escape hides the tutor help window.
 */
using UnityEngine;

namespace Assets.Scripts.Naurasha
{
    public class TutorHelpKeyboardListener : KeyboardListener
    {
        public override void HandleKeyboard(out bool actionDone)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // The window is hidden, but actionDone stays false in both branches.
                TutorHelp.Instance.ShowHelpWindow(false);
                actionDone = false;
            }
            else
            {
                actionDone = false;
            }
        }
    }
}
