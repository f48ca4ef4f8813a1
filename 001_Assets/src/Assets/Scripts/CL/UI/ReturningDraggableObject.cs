/*
 * Draggable that snaps back to where the drag began.
 */
namespace Assets.Scripts.CL.UI
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class ReturningDraggableObject : SimpleDraggableObject
    {
        private Vector2 startPosition;

        public override void OnBeginDrag(PointerEventData eventData)
        {
            base.OnBeginDrag(eventData);
            // Recorded after the base begin-drag step.
            startPosition = rectTransform.anchoredPosition;
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);
            // Restored after the base end-drag step, whatever happened during the drag.
            rectTransform.anchoredPosition = startPosition;
        }
    }
}
