/*
 * Forwards the scroll position to the slider only when IncludeInteractable is off or the slider is
 * interactable; otherwise the slider stays where it is.
 */
using UnityEngine;

public class ScrollSliderControllerByTrigger : ScrollSliderControl
{
    [SerializeField, Tooltip("Перемещение ползунка только при активном Interactable у слайдера")]
    protected bool IncludeInteractable;

    public override void ChangeSliderPosition()
    {
        if (IncludeInteractable && sliderToMove.interactable || !IncludeInteractable)
        {
            base.ChangeSliderPosition();
        }
    }
}
