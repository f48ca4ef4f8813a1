/*
 * Swaps the mouse cursor to a set software texture while the pointer hovers this draggable object
 * and no drag is underway. It restores the default cursor when the pointer leaves outside a drag,
 * or when a drag ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MouseEventDragObject : DragObject, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Hotspot passed to Cursor.SetCursor, so the click point sits 32 pixels right of and 32 pixels
    /// below the texture's top-left corner.
    /// </summary>
    Vector2 cursorCenterOffset = new Vector2(32, 32);
    private Texture2D cursor;

    public void SetTargetCursor(Texture2D cursor)
    {
        this.cursor = cursor;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // pointerDrag is non-null while something is being dragged, so hovering during a drag
        // leaves the cursor alone. With no texture set, hovering changes nothing.
        if (eventData.pointerDrag == null && cursor != null)
        {
            Cursor.SetCursor(cursor, cursorCenterOffset, CursorMode.ForceSoftware);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (eventData.pointerDrag == null)
        {
            Cursor.SetCursor(null, cursorCenterOffset, CursorMode.ForceSoftware);
        }
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);
        // The reset comes after the base handling because OnPointerExit ignores exits that happen
        // mid-drag, which would otherwise leave the custom cursor in place.
        Cursor.SetCursor(null, cursorCenterOffset, CursorMode.ForceSoftware);

    }
}
