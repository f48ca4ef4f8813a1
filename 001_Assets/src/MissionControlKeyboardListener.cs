/*
 * Toggles the lab pause on Escape, but only once the initial lab is set. When a tutor or language
 * UI exists, the language warning panel must also be hidden. In every other case the key is left
 * unconsumed.
 */
using UnityEngine;

/// <summary>
/// Обработчик нажатий клавиатуры на экране лабораторий
/// </summary>
public class MissionControlKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape) &&
            BaseTaskBreaker.instance.InitialLab &&
            (!VersionController.Instance.HasTutorOrLanguageUI || !SelectLanguageController.Instance.LanguagePanelShowed))
        {
            actionDone = true;
            if (PauseController.instance.isPaused)
            {
                MissionControl.missionControl.UnPauseGame();
            }
            else
            {
                MissionControl.missionControl.PauseGame();
            }
        }
        else
        {
            actionDone = false;
        }
    }
}
