/*
 * Keeps a slider and a scroll view in sync both ways, mapping slider value over maxValue to the
 * normalized position. It hides the slider handle unless the content is taller than the viewport.
 */
using UnityEngine;

public class ScrollSliderWithHandleControl : ScrollSliderControl
{
    /// <summary>
    /// Heights are compared even when isHorisontal is set.
    /// </summary>
    private bool EnableScrollbar => scrollableSpace.content.rect.height > scrollableSpace.viewport.rect.height;

    private void Start()
    {
        ChangeSliderHolder();
    }

    public override void ChangeSliderPosition()
    {
        base.ChangeSliderPosition();
        ChangeSliderHolder();
    }

    public void ChangeSpacePosition()
    {
        if (isHorisontal)
        {
            scrollableSpace.horizontalNormalizedPosition = sliderToMove.value / sliderToMove.maxValue;
        }
        else
        {
            scrollableSpace.verticalNormalizedPosition = sliderToMove.value / sliderToMove.maxValue;
        }
    }

    private void ChangeSliderHolder()
    {
        if (EnableScrollbar)
        {
            sliderToMove.handleRect.gameObject.SetActive(true);
        }
        else
        {
            sliderToMove.handleRect.gameObject.SetActive(false);
        }
    }
}
