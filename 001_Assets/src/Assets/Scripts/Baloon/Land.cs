/*
 * Forwards the start and end of each collision with this ground object to the balloon controller's
 * landing handlers.
 */
using UnityEngine;

namespace Assets.Scripts.Baloon
{
    public class Land : MonoBehaviour
    {
        private void OnCollisionEnter()
        {
            AirBaloonController.instance.BaloonOnLand();
        }

        private void OnCollisionExit()
        {
            AirBaloonController.instance.BaloonAfterLand();
        }
    }
}
