/*
 * Claims Escape without doing anything else. actionDone is true only when Escape is pressed this
 * frame and no LevelMap instance exists, and false in every other case.
 */
using UnityEngine;

namespace Assets.Scripts.Naurasha
{
    public class MainControlKeyboardListener : KeyboardListener
    {
        public override void HandleKeyboard(out bool actionDone)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (Assets.Scripts.Baloon.LevelMap.Instance != null)
                {
                    actionDone = false;
                }
                else
                {
                    actionDone = true;
                }
            }
            else
            {
                actionDone = false;
            }
        }
    }
}
