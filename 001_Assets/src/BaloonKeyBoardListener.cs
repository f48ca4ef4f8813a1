/*
 * Handles Escape during the balloon exercise. When time is nearly stopped (timeScale below 0.1),
 * it resumes play; otherwise it pauses, and only while the cards and pause buttons are enabled.
 * Either action needs positive health and a connected current sensor. Escape is always reported as
 * consumed, even when nothing runs.
 */
using UnityEngine;

/// <summary>
/// Обработчик нажатий клавиатуры при открытии карт облачного упражнения
/// </summary>
public class BaloonKeyBoardListener : KeyboardListener
{
    bool EnableEscButton => AirBaloonController.instance.Helth > 0 && SensorsController.sensorsController.CurrentSensor.IsConnected;
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (Time.timeScale < 0.1f)
            {
                if (EnableEscButton)
                {
                    BaloonGUIControl.Instance.PressPlay();
                }
            }
            else
            {
                if (BaloonGUIControl.Instance.StateCardsButton && BaloonGUIControl.Instance.StatePauseButton && EnableEscButton)
                {
                    BaloonGUIControl.Instance.PressPause();
                }
            }
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
