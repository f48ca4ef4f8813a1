using UnityEngine;

namespace Assets.Scripts.Baloon
{
    public class BaloonKeyBoardListener : KeyboardListener
    {
        /// <summary>
        /// Escape is honoured only while health is above zero and the current sensor is connected.
        /// </summary>
        private bool EnableEscButton
        {
            get { return AirBaloonController.instance.Helth > 0 && SensorsController.TypedInstance.IsCurrentSensorConnected(); }
        }

        public override void HandleKeyboard(out bool actionDone)
        {
            if (!Input.GetKeyDown(KeyCode.Escape))
            {
                actionDone = false;
                return;
            }

            // Time scale below 0.1 is treated as paused, matching PauseState setting it to 0.
            if (Time.timeScale < 0.1f)
            {
                //если игра на паузе
                if (EnableEscButton)
                {
                    BaloonGUIControl.Instance.PressPlay();
                }
            }
            else if (
                BaloonGUIControl.Instance.StateCardsButton //если открыт список карт
                && BaloonGUIControl.Instance.StatePauseButton //и открыта кнопка паузы
                && EnableEscButton
            )
            {
                BaloonGUIControl.Instance.PressPause();
            }

            // Any Escape press is reported as handled, even when neither branch acted.
            actionDone = true;
        }
    }
}
