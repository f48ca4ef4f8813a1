/*
 * Holds references to a loading slider, its style and its text label.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingSliderData : MonoBehaviour
{
    [SerializeField]
    internal Slider slider = default;
    [SerializeField]
    internal BarStyle style = default;
    [SerializeField]
    internal Text sliderText = default;
}
