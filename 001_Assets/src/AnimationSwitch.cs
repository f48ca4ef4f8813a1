/*
 * Toggles the active state of one serialized GameObject through separate On and Off methods.
 */
using UnityEngine;

public class AnimationSwitch : MonoBehaviour
{
    [SerializeField] private GameObject switchObject;

    public void On()
    {
        switchObject.SetActive(true);
    }

    public void Off()
    {
        switchObject.SetActive(false);
    }
}
