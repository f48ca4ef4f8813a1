/*
 * Serializable pairing of a sensor type with its UI Image, so the pair can be edited in the
 * Inspector.
 */
using System;
using UnityEngine.UI;

[Serializable]
public struct SensorIcon
{
    public SensorType type;
    public Image icon;
}
