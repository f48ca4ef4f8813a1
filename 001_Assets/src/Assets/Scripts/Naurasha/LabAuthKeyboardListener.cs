/*
 * On Escape, hides this GameObject and resumes the simulation through MissionControl, but only
 * while the continue button is interactable. Otherwise actionDone is false.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Naurasha
{
    public class LabAuthKeyboardListener : KeyboardListener
    {
        [SerializeField] private Button continueButton;
        
        public override void HandleKeyboard(out bool actionDone)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (continueButton.IsInteractable())
                {
                    gameObject.SetActive(false);
                    MissionControl.missionControl.ContinueSimulation();
                    actionDone = true;
                }
                else
                {
                    actionDone = false;
                }
            }
            else
            {
                actionDone = false;
            }
        }
    }
}
