/*
 * Copies a scroll view's normalized position to a slider, on the axis chosen by isHorisontal and
 * scaled to the slider range: position 0.3 with maxValue 10 gives 3.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollSliderControl : MonoBehaviour
{
    [SerializeField] protected ScrollRect scrollableSpace;
    [SerializeField] protected Slider sliderToMove;
    [SerializeField] protected bool isHorisontal;

    #region Public methods
    public virtual void ChangeSliderPosition()
    {
        if (isHorisontal)
        {
            sliderToMove.value = scrollableSpace.horizontalNormalizedPosition * (sliderToMove.maxValue);
        }
        else
        {
            sliderToMove.value = scrollableSpace.verticalNormalizedPosition * (sliderToMove.maxValue);
        }
    }
    #endregion

}
