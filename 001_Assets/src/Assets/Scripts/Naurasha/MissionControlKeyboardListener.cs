/*
 * Escape toggles pause in the mission scene when only one scene is loaded, unless the language
 * panel is open. actionDone reports whether the key was handled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Naurasha
{
    public class MissionControlKeyboardListener : KeyboardListener
    {
        public override void HandleKeyboard(out bool actionDone)
        {
            if (Input.GetKeyDown(KeyCode.Escape) && SceneManager.sceneCount <= 1)
            {
                // With the language panel open, the key is left unhandled so another listener can
                // use it.
                if (VersionController.Instance.HasTutorOrLanguageUI && SelectLanguageController.Instance.LanguagePanelShowed)
                {
                    actionDone = false;
                    return;
                }

                actionDone = true;
                if (PauseController.instance.isPaused)
                {
                    MissionControl.missionControl.OnUnPauseClick();
                }
                else
                {
                    MissionControl.missionControl.OnPauseClick();
                }
            }
            else
            {
                actionDone = false;
            }
        }
    }
}
