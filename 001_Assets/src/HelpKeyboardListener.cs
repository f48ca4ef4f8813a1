using UnityEngine;

/// <summary>
/// Обработчик нажатий клавиатуры для открытия окна помощи
/// </summary>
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
