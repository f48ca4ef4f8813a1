/*
 * In the settings scene, Escape closes settings without saving, unless the warning window is
 * showing. Only one scene may be loaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Naurasha
{
    public class SettingsKeyboardListener : KeyboardListener
    {
        public override void HandleKeyboard(out bool actionDone)
        {
            if (Input.GetKeyDown(KeyCode.Escape) && SceneManager.sceneCount <= 1)
            {
                // While the warning window is open, Escape is left unhandled.
                if (SettingsPanel.settingsPanel.StateWarningWindow)
                {
                    actionDone = false;
                    return;
                }

                actionDone = true;
                MissionControl.missionControl.SettingsCloseWithoutSave();
            }
            else
            {
                actionDone = false;
            }
        }

    }
}
