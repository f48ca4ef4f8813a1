/*
 * Base for sensor picker windows. Awake wires the exit button to Exit, which hides the content.
 * ExitWithChosenSensor runs the subclass callback before hiding, and overrides of Awake must call
 * base.Awake to keep the exit button working.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CL.UI
{
    public abstract class SensorsListWindow : MonoBehaviour
    {
        [SerializeField] protected GameObject content;

        [SerializeField] private Button exitButton;

        protected abstract void ActivateChoosingCallback();

        protected virtual void Awake()
        {
            exitButton.onClick.RemoveAllListeners();
            exitButton.onClick.AddListener(Exit);
        }

        protected virtual void Exit()
        {
            content.SetActive(false);
        }

        protected void ExitWithChosenSensor()
        {
            ActivateChoosingCallback();
            Exit();
        }
    }
}
