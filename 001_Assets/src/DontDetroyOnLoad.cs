/*
 * Keeps this object across scene loads and registers it with SettingsController.
 */
using UnityEngine;

public class DontDetroyOnLoad : MonoBehaviour
{
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        SettingsController.AddObjectToDontDestroy(gameObject);
    }
}
