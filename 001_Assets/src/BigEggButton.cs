/*
 * Component exposing a public HideEgg method that takes no action when called.
 */
using UnityEngine;

public class BigEggButton : MonoBehaviour
{
    public void HideEgg()
    {
    }
}
