/*
 * Destroys this object unless the editor version is active.
 */
using UnityEngine;

public class EditorObject : MonoBehaviour
{
    void Awake()
    {
        if (VersionController.Instance.EditorVersion == true)
            return;

        Destroy(gameObject);
    }
}
