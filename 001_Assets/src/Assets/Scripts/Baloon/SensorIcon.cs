/*
 * Serializable pair that links a sensor type to the UI image that shows it.
 */
using System;
using UnityEngine.UI;

namespace Assets.Scripts.Baloon
{
    [Serializable]
    public struct SensorIcon
    {
        public SensorType type;
        public Image icon;
    }
}
