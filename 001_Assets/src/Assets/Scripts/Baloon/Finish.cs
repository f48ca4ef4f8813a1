/*
 * Any collider entering this trigger, tagged or not, calls OnFinishPosition on the balloon
 * controller; leaving it does nothing.
 */
using UnityEngine;

namespace Assets.Scripts.Baloon
{
    public class Finish : MonoBehaviour
    {
        private void OnTriggerEnter(Collider other)
        {
            AirBaloonController.instance.OnFinishPosition();
        }

        private void OnTriggerExit(Collider other)
        {
        }
    }
}
