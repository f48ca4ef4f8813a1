/*
 * Forwards a drop on this slot to the test request manager as a move to placePosition. Drops with
 * nothing dragged are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PlaceForDropSequenceTestImage : PlaceForDrop
{
    public override void OnDrop(PointerEventData eventData)
    {
        if (eventData.pointerDrag != null)
            TestRequestManager.Instance.MoveDraggableElement(placePosition);
    }
}
