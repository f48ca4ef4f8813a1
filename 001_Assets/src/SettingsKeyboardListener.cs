using UnityEngine;

/// <summary>
/// Обработчик нажатий клавиатуры для окна настроек во время выполнения задания
/// </summary>
public class SettingsKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        // Escape closes settings without saving, but only when quitting is allowed and no warning
        // is open.
        if (Input.GetKeyDown(KeyCode.Escape) && MissionControl.missionControl.readyForQuit && !SettingsPanel.settingsPanel.StateWarningWindow)
        {
            actionDone = true;
            MissionControl.missionControl.SettingsCloseWithoutSave();
        }
        else
        {
            actionDone = false;
        }
    }
}
