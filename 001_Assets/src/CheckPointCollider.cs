/*
 * Reports the balloon touching a checkpoint to the balloon controller, and clears its safe-place
 * flag when contact ends.
 */
using UnityEngine;

public class CheckPointCollider: MonoBehaviour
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
