/*
 * Acts as a corner resize handle for UI elements. On drag start it runs the caller's begin
 * callback and moves each listed RectTransform's pivot to the corner opposite the dragged one,
 * shifting the position to make up for it. It also moves each listed BoxCollider2D's offset toward
 * the dragged corner and computes CurrentMaxWidth. Drag events in between only reach the drag
 * callback. On drag end the end callback runs, then pivots return to the centre and collider
 * offsets to zero.
 */
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChangePivot : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IDragHandler, IEndDragHandler, IBeginDragHandler 
{
    [SerializeField]
    private List<RectTransform> transformChangingObj;    
    [SerializeField]
    private List<BoxCollider2D> colliderChangingObj; 
    [SerializeField]
    private RectTransform mainRectTransform;    
    [SerializeField]
    private Corner corner;    
    /// <summary>
    /// Cursor hotspot: the texture point 32 pixels right and down from its top-left follows the
    /// pointer.
    /// </summary>
    private readonly Vector2 cursorCenterOffset = new Vector2(32, 32);
    /// <summary>
    /// Recomputed at each drag start by SetMaxWidth as the smaller of the two distances from the
    /// fixed corner to mainRectTransform's edges on the dragged side.
    /// </summary>
    public float CurrentMaxWidth { get; private set; }

    private readonly Vector2 defaultPivot = new Vector2(0.5f, 0.5f);
    /// <summary>
    /// The dragged corner; the pivot goes to the diagonally opposite corner, which then stays
    /// fixed.
    /// </summary>
    public enum Corner
    {
        RightUp,
        RightDown,
        LeftDown,
        LeftUp
    }
    /// <summary>
    /// Assigned through the three setters and invoked without a null check, so all three must be
    /// set before the first drag.
    /// </summary>
    protected Action<PointerEventData> beginDragAction;    
    protected Action<PointerEventData> onDragAction;    
    protected Action<PointerEventData> endDragAction;    
    private Texture2D cursor;

    public void SetTargetCursor(Texture2D cursor)
    {
        this.cursor = cursor;
    }

    /// <summary>
    /// Runs while pivots are still centred; each branch shifts anchoredPosition by half of
    /// rect.width on both axes toward the new pivot.
    /// </summary>
    private void ChangeTransformPivot()
    {
        foreach (var item in transformChangingObj)
        {
            switch (corner)
            {
                case Corner.LeftDown:
                    item.pivot = new Vector2(1f, 1f);
                    // Example: a 100 by 100 item at (200, 200) gets pivot (1, 1) and position
                    // (250, 250), where its top-right corner already was, so it does not jump.
                    item.anchoredPosition = new Vector2(item.anchoredPosition.x + item.rect.width * 0.5f, item.anchoredPosition.y + item.rect.width * 0.5f);
                    break;
                case Corner.LeftUp:
                    item.pivot = new Vector2(1f, 0f);
                    item.anchoredPosition = new Vector2(item.anchoredPosition.x + item.rect.width * 0.5f, item.anchoredPosition.y - item.rect.width * 0.5f);
                    break;

                case Corner.RightUp:
                    item.pivot = new Vector2(0f, 0f);
                    item.anchoredPosition = new Vector2(item.anchoredPosition.x - item.rect.width*0.5f, item.anchoredPosition.y - item.rect.width * 0.5f);
                    break;
                case Corner.RightDown:
                    item.pivot = new Vector2(0f, 1f);
                    item.anchoredPosition = new Vector2(item.anchoredPosition.x - item.rect.width * 0.5f, item.anchoredPosition.y + item.rect.width * 0.5f);
                    break;
            }            
        }

        // Each offset moves half of size.x on both axes toward the dragged corner.
        foreach (var item in colliderChangingObj)
        {
            switch (corner)
            {
                case Corner.LeftDown:
                    item.offset = new Vector2(item.offset.x - item.size.x * 0.5f, item.offset.y - item.size.x * 0.5f);
                    break;
                case Corner.LeftUp:
                    item.offset = new Vector2(item.offset.x - item.size.x * 0.5f, item.offset.y + item.size.x * 0.5f);
                    break;

                case Corner.RightUp:
                    item.offset = new Vector2(item.offset.x + item.size.x * 0.5f, item.offset.y + item.size.x * 0.5f);
                    break;
                case Corner.RightDown:
                    item.offset = new Vector2(item.offset.x + item.size.x * 0.5f, item.offset.y - item.size.x * 0.5f);
                    break;
            }
        }
    }

    /// <summary>
    /// Reverses the shift using the width at drag end, so the centre lands on the resized item.
    /// Example: LeftDown, fixed corner at (250, 250), width now 60: the position becomes (220,
    /// 220).
    /// </summary>
    private void SetStartPivot()
    {
        foreach (var item in transformChangingObj)
        {
            item.pivot = defaultPivot;
            switch (corner)
            {
                case Corner.LeftDown:                    
                    item.anchoredPosition = new Vector2(item.anchoredPosition.x - item.rect.width * 0.5f, item.anchoredPosition.y - item.rect.width * 0.5f);
                    break;
                case Corner.LeftUp:                    
                    item.anchoredPosition = new Vector2(item.anchoredPosition.x - item.rect.width * 0.5f, item.anchoredPosition.y + item.rect.width * 0.5f);
                    break;

                case Corner.RightUp:
                    item.anchoredPosition = new Vector2(item.anchoredPosition.x + item.rect.width * 0.5f, item.anchoredPosition.y + item.rect.width * 0.5f);
                    break;
                case Corner.RightDown:
                    item.anchoredPosition = new Vector2(item.anchoredPosition.x + item.rect.width * 0.5f, item.anchoredPosition.y - item.rect.width * 0.5f);
                    break;
            }

        }        

        foreach (var item in colliderChangingObj)
        {
            // Offsets are set to zero rather than shifted back, so colliders end centred whatever
            // offset they had before the drag.
            item.offset = Vector2.zero;
        }
    }

    /// <summary>
    /// Reads only the first RectTransform, so that list must not be empty. ChangeTransformPivot
    /// must run first so that its position is the fixed corner. Here x and y act as distances from
    /// mainRectTransform's left and bottom edges.
    /// </summary>
    private void SetMaxWidth()
    {
        var rightBorder = mainRectTransform.rect.width - transformChangingObj[0].anchoredPosition.x;
        var topBorder = mainRectTransform.rect.height - transformChangingObj[0].anchoredPosition.y;
        switch (corner)
        {
            case Corner.LeftDown:
                if (transformChangingObj[0].anchoredPosition.x> transformChangingObj[0].anchoredPosition.y)
                    CurrentMaxWidth = transformChangingObj[0].anchoredPosition.y;
                else
                    CurrentMaxWidth = transformChangingObj[0].anchoredPosition.x;                
                break;
            case Corner.LeftUp:
                if (transformChangingObj[0].anchoredPosition.x > topBorder)
                    CurrentMaxWidth =topBorder;
                else
                    CurrentMaxWidth = transformChangingObj[0].anchoredPosition.x;
                break;

            // Example: main rect 800 by 600, corner at (300, 500): rightBorder is 500, topBorder
            // is 100, so the result is 100.
            case Corner.RightUp:
                if (rightBorder > topBorder)
                    CurrentMaxWidth = topBorder;
                else
                    CurrentMaxWidth = rightBorder;
                break;

            case Corner.RightDown:
                if (rightBorder > transformChangingObj[0].anchoredPosition.y)
                    CurrentMaxWidth = transformChangingObj[0].anchoredPosition.y;
                else
                    CurrentMaxWidth = rightBorder;
                break;                               
        }
    }

    public void SetBeginDragAction(Action<PointerEventData> action)
    {
        beginDragAction = action;
    }

    public void SetDragAction(Action<PointerEventData> action)
    {
        onDragAction = action;
    }

    public void SetEndDragAction(Action<PointerEventData> action)
    {
        endDragAction = action;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // During a drag the cursor is left alone, so slipping off the handle mid-drag keeps it.
        if (!eventData.dragging)
            Cursor.SetCursor(cursor, cursorCenterOffset, CursorMode.ForceSoftware);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!eventData.dragging)
            Cursor.SetCursor(null, cursorCenterOffset, CursorMode.ForceSoftware);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // The callback sees the centred pivot; SetMaxWidth must follow ChangeTransformPivot
        // because it reads the shifted position.
        beginDragAction(eventData);
        ChangeTransformPivot();
        SetMaxWidth();
    }   

    public void OnDrag(PointerEventData eventData)
    {
        onDragAction(eventData);        
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // The end callback runs first, so it still sees the fixed-corner pivot and position.
        endDragAction(eventData);
        SetStartPivot();
    }
    
}
