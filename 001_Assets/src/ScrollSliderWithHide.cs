/// <summary>
/// Shows the slider only while the scroll content is taller than its viewport, rechecked every
/// frame.
/// </summary>
public class ScrollSliderWithHide : ScrollSliderControl
{
    private bool EnableScrollbar => scrollableSpace.content.rect.height > scrollableSpace.viewport.rect.height;

    private void Start()
    {
    }

    private void Update()
    {
        sliderToMove.gameObject.SetActive(EnableScrollbar);
    }
}
