/*
 * Moves the object right each physics step at twice SceneLoadController.Instance.Progress units
 * per second, e.g. 0.5 gives 1 per second, and returns it to its starting local x and y when
 * disabled.
 */
using UnityEngine;

public class FoxController :
    MonoBehaviour
{
    private Vector3 startPosition;

    private void Start()
    {
        // The two-argument constructor sets z to 0, so OnDisable also resets local z to 0.
        startPosition = new Vector3(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y);
    }

    private void FixedUpdate()
    {
        gameObject.transform.position = new Vector3(
            gameObject.transform.position.x + SceneLoadController.Instance.Progress * 2 * Time.fixedDeltaTime,
            gameObject.transform.position.y,
            gameObject.transform.position.z);
    }

    private void OnDisable()
    {
        gameObject.transform.localPosition = new Vector3(startPosition.x, startPosition.y);
    }
}
