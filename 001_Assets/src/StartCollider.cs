/*
 * Reports contact with the start area beginning and ending to the balloon controller.
 */
using UnityEngine;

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
