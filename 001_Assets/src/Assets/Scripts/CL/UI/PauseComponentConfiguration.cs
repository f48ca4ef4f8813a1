/*
 * Shows or hides the start/stop button by activating its GameObject.
 */
namespace Assets.Scripts.CL.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    public class PauseComponentConfiguration : MonoBehaviour
    {
        [SerializeField]
        private Button startStopButton;

        public void SetStateToStartStopButton(bool state)
        {
            startStopButton.gameObject.SetActive(state);
        }
    }
}
