/*
 * Closes the help through MissionControl when Escape is pressed this frame, and reports through
 * actionDone whether it did so.
 */
using UnityEngine;

namespace Assets.Scripts.Naurasha
{
    public class HelpKeyboardListener : KeyboardListener
    {
        public override void HandleKeyboard(out bool actionDone)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                MissionControl.missionControl.HelpClose();
                actionDone = true;
            }
            else
            {
                actionDone = false;
            }
        }
    }
}
