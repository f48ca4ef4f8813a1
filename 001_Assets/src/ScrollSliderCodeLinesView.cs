/*
 * Keeps a vertical slider in sync with a scroll view of code lines and shows the slider handle
 * only while the content is taller than the viewport. When it is taller, the content pivot moves
 * to the bottom edge, otherwise to the top edge. Start and ChangeSliderPosition both reapply this
 * check.
 */
using UnityEngine;

public class ScrollSliderCodeLinesView : ScrollSliderControl
{
    [SerializeField] private RectTransform CodeLinesView;

    private Vector2 disablePivot = new Vector2(0.5f, 0f);
    private Vector2 enablePivot = new Vector2(0.5f, 1f);

    private bool EnableScrollbar => scrollableSpace.content.rect.height > scrollableSpace.viewport.rect.height;

    private void Start()
    {
        ChangeSliderHolder();
    }

    public override void ChangeSliderPosition()
    {
        // Always uses the vertical axis, unlike the base method, which honours isHorisontal.
        sliderToMove.value = scrollableSpace.verticalNormalizedPosition * (sliderToMove.maxValue);
        ChangeSliderHolder();
    }

    public void ChangeSpacePosition()
    {
        scrollableSpace.verticalNormalizedPosition = sliderToMove.value / sliderToMove.maxValue;
    }
    public void SetValue(float value)
    {
        if (EnableScrollbar)
        {
            sliderToMove.value = value;
        }
    }

    public void ChangeSliderHolder()
    {
        // The pivot moves to the bottom only when the handle goes from hidden to shown, so later
        // scroll updates leave it alone. The hidden case resets the pivot on every call.
        if (EnableScrollbar && !(sliderToMove.handleRect).gameObject.activeSelf)
        {
            sliderToMove.handleRect.gameObject.SetActive(true);
            ChangeCodeLinesPivot(disablePivot);
        }
        if (!EnableScrollbar)
        {
            sliderToMove.handleRect.gameObject.SetActive(false);
            ChangeCodeLinesPivot(enablePivot);
        }

    }

    public void SetEnablePivot()
    {
        ChangeCodeLinesPivot(enablePivot);
    }

    public void CheckPivot()
    {
        if (EnableScrollbar)
        {
            ChangeCodeLinesPivot(disablePivot);
        }
    }

    private void ChangeCodeLinesPivot(Vector2 pivot)
    {
        scrollableSpace.content.GetComponent<RectTransform>().pivot = pivot;
    }
}
