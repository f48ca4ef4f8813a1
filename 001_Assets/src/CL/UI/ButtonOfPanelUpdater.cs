/*
 * Lets other code replace the click handler of one serialized button and switch whether it accepts
 * clicks.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CL.UI
{
    public class ButtonOfPanelUpdater : MonoBehaviour
    {
        [SerializeField] private Button button;

        public void AddListener(UnityEngine.Events.UnityAction listener)
        {

            // Clearing first drops handlers added by earlier calls.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(listener);
        }

        public void SetState(bool state)
        {
            button.interactable = state;
        }
    }
}
