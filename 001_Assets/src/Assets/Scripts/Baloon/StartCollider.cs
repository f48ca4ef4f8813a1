/*
 * Tells the balloon controller it reached the start platform, and on leaving runs the same
 * after-land handler as Land.
 */
using UnityEngine;

namespace Assets.Scripts.Baloon
{
    public class StartCollider : MonoBehaviour
    {
        private void OnCollisionEnter()
        {
            AirBaloonController.instance.OnStartPosition();
        }

        private void OnCollisionExit()
        {
            AirBaloonController.instance.BaloonAfterLand();
        }
    }
}
