/*
 * Reports balloon collisions with a checkpoint to AirBaloonController and clears its onSafePlace
 * flag when contact ends.
 */
using UnityEngine;

namespace Assets.Scripts.Baloon
{
    public class CheckPointCollider : MonoBehaviour
    {
        public void OnCollisionEnter()
        {
            AirBaloonController.instance.BaloonOnCheckPoint();
        }

        public void OnCollisionExit()
        {
            AirBaloonController.instance.onSafePlace = false;
        }
    }
}
