/*
 * Shows or hides the confirmation window by toggling its GameObject.
 */
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class WindowConfirmationStateChanger : MonoBehaviour
    {
        public void SetWindowState(bool state) => gameObject.SetActive(state);
    }
}
