/*
 * Sets up a draggable test image. While dragging, it highlights the drop place under the pointer
 * and hides the one highlighted before. On drag end it hides any highlight and resets the dragged
 * element index to -1.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class SequenceTestImageDragObject : IdDragObject
{
    Action hideDragPointer;

    public void SetDragActions(string id, Action startDrag)
    {
        ResetDrag();
        SetId(id);
        SetStartDragAction(startDrag);
        SetOnDragAction((eventData) =>
        {
            hideDragPointer?.Invoke();

            if (eventData.pointerCurrentRaycast.gameObject != null)
            {
                PlaceForDrop placeForDrop = eventData.pointerCurrentRaycast.gameObject.GetComponent<PlaceForDrop>();
                if (placeForDrop != null && placeForDrop.enabled)
                {
                    placeForDrop.ShowPointer();
                    // The closure remembers which place to hide and clears itself, so each drag
                    // event hides at most the last pointer shown.
                    hideDragPointer = () =>
                    {
                        placeForDrop.HidePointer();
                        hideDragPointer = null;
                    };
                }
            }
        });
        SetEndDragAction(() =>
        {
            hideDragPointer?.Invoke();
            TestView.Instance.SetDraggableElementIndex((-1));
        });
    }
}
