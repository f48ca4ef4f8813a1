/*
 * Lets a UI object be dragged only inside an area. A drag that starts or ends outside the
 * notIncludedArea bounds sends the object back to its start point. A 2D collision freezes movement
 * until the contact ends. If the canvas is at HIGH_CANVAS_LAYER when a collision starts, FromSide
 * is queued on onDragAction. The next drag event then pushes the object back by half of that
 * event's movement.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class RestrictedDragObject : MouseEventDragObject
{
    [SerializeField] private BoxCollider2D detector;
    [SerializeField] private RectTransform notIncludedArea;
    [SerializeField] private RectTransform thisObjRT;

    /// <summary>
    /// Set by collisions; while true, OnDrag stops moving the object.
    /// </summary>
    public bool StopDrag { get; private set; }
    public bool AbroadArea
    {
        get
        {
            // Out of bounds when anchoredPosition leaves 0..width or 0..height of notIncludedArea.
            // With width 200, x = 210 or x = -1 counts as outside.
            if ((rectTransform.anchoredPosition.x > notIncludedArea.rect.width || rectTransform.anchoredPosition.x < 0) 
                || (rectTransform.anchoredPosition.y > notIncludedArea.rect.height || rectTransform.anchoredPosition.y < 0))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    public void ChangeSizeCollider(float size)
    {
        detector.size = new Vector2(size, size);
    }

    /// <summary>
    /// Moves the detector by half its size into a quadrant chosen by the direction. With size 40,
    /// HorizontalRight gives (20, 20) and VerticalDown gives (-20, -20).
    /// </summary>
    public void OffsetByHalfWidth(DragDirection direction)
    {
        switch(direction)
        {
            case DragDirection.HorizontalRight:
                detector.offset = new Vector2(detector.size.x*0.5f, detector.size.y * 0.5f);
                break;

            case DragDirection.HorizontalLeft:
                detector.offset = new Vector2(detector.size.x * 0.5f, -detector.size.y * 0.5f);
                break;

            case DragDirection.VerticalUp:
                detector.offset = new Vector2(-detector.size.x * 0.5f, detector.size.y * 0.5f);
                break;

            case DragDirection.VerticalDown:
                detector.offset = new Vector2(-detector.size.x * 0.5f, -detector.size.y * 0.5f);
                break;
        }
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        // A drag begun out of bounds only resets the position; base.OnBeginDrag is not called.
        if (AbroadArea)
            GoToStartPosition();
        else
        {
            StopDrag = false;
            base.OnBeginDrag(eventData);
        }
    }

    public override void OnDrag(PointerEventData eventData)
    {
        if (StopDrag)
        {
            // Listeners still run while stopped, which is how a queued FromSide receives its
            // event.
            onDragAction?.Invoke(eventData);
            return;
        }
        // Moves by the raw pointer delta, without scaling by the canvas.
        rectTransform.anchoredPosition += eventData.delta;
        onDragAction?.Invoke(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        if (AbroadArea)
            GoToStartPosition();
        // The base end-drag handling runs whether or not the object was reset, and the inherited
        // cursor reset depends on it.
        base.OnEndDrag(eventData);
    }
    private void OnCollisionEnter2D(Collision2D other)
    {
        StopDrag = true;
        // Each such collision adds another FromSide subscription; each drag event that runs
        // FromSide removes one.
        if (canvas.sortingOrder == HIGH_CANVAS_LAYER)
            onDragAction += FromSide;
    }

    private void OnCollisionExit2D(Collision2D other)
    {
        StopDrag = false;
        if (AbroadArea)
            GoToStartPosition();
    }

    public override void GoToStartPosition()
    {
        var rect = rectTransform.rect;
        // Both coordinates come from the width, so a 100 by 60 rect goes to (50, 50). The same
        // point is applied to thisObjRT.
        Vector2 halfPosition = new Vector2(rect.width * 0.5f, rect.width * 0.5f);
        rectTransform.anchoredPosition = halfPosition;
        thisObjRT.anchoredPosition = halfPosition;
    }

    public void FromSide(PointerEventData eventData)
    {
        // A delta of (10, -4) moves the object by (-5, 2). FromSide then removes itself, so it
        // acts once per subscription.
        Vector2 decreasedDelta = eventData.delta/2f;
        rectTransform.anchoredPosition -= decreasedDelta;
        onDragAction -= FromSide;
    }
}
