/*
 * Forwards a drop on this slot to the lesson controller. Depending on insertToPosition, the
 * controller moves the dragged element to this slot or inserts it at this position.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PlaceForDropLessonElement : PlaceForDrop
{
    public override void OnDrop(PointerEventData eventData)
    {
        // Drops with no dragged object are ignored.
        if (eventData.pointerDrag != null)
        {
            if (!insertToPosition)
                CardsAppLessonsController.Instance.MoveDraggableElement(placePosition);
            else
                CardsAppLessonsController.Instance.MoveIntoPosition(placePosition);
        }
    }
}
