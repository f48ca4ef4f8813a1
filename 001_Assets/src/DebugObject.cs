/*
 * Activates the assigned object at start only when VersionController reports a non-release build.
 */
using UnityEngine;

public class DebugObject : MonoBehaviour
{
    [SerializeField] GameObject gameObject;
    void Start()
    {
        gameObject.SetActive(!VersionController.Instance.Release);
    }
}
