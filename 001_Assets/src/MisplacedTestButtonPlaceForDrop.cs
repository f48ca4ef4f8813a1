/*
 * A drop target that invokes the callback set with SetOnDropAction when something is dropped on it
 * while being dragged.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MisplacedTestButtonPlaceForDrop : PlaceForDrop
{
    System.Action onDrop;

    public override void OnDrop(PointerEventData eventData)
    {
        if (eventData.pointerDrag != null)
        {
            // SetOnDropAction must have been called first, because onDrop is invoked with no null
            // check.
            CheckCorrectSequenceAnswer();
        }
    }

    public void SetOnDropAction(System.Action onDrop)
    {
        this.onDrop = onDrop;
    }

    public void CheckCorrectSequenceAnswer()
    {
        onDrop();
    }
}
