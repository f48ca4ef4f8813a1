/*
 * Extends SimpleDraggableObject with one optional callback each for drag start, drag and drag end.
 * When afterDragGoToStart is set, the object returns to a zero anchored position after each drag.
 */
using System;
using Assets.Scripts.CL.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class DragObject : SimpleDraggableObject
{
    [SerializeField]
    protected bool afterDragGoToStart = true;

    protected Action startDragAction;
    protected Action<PointerEventData> onDragAction;
    protected Action endDragAction;

    public void Enable() => this.enabled = true;

    public void Disable() => this.enabled = false;

    /// <summary>
    /// Each setter replaces the earlier callback, so only one callback of each kind is kept.
    /// </summary>
    public void SetStartDragAction(Action action)
    {
        this.startDragAction = action;
    }

    public void SetOnDragAction(Action<PointerEventData> action)
    {
        this.onDragAction = action;
    }

    public void SetEndDragAction(Action action)
    {
        this.endDragAction = action;
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);
        this.startDragAction?.Invoke();
    }

    /// <summary>
    /// The drag callback runs before the base handler does, while the start and end callbacks run
    /// after it.
    /// </summary>
    public override void OnDrag(PointerEventData eventData)
    {
        this.onDragAction?.Invoke(eventData);
        base.OnDrag(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);
        this.endDragAction?.Invoke();

        if (this.afterDragGoToStart)
            GoToStartPosition();
    }

    /// <summary>
    /// Virtual, so subclasses can redefine the resting position; OnEndDrag and ResetDrag both call
    /// it.
    /// </summary>
    public virtual void GoToStartPosition()
    {
        this.rectTransform.anchoredPosition = Vector2.zero;
    }

    public void ResetDrag()
    {
        GoToStartPosition();
        UnBlockCanvasGroup();
    }

    public void EndDragForced()
    {
        UnBlockCanvasGroup();
        this.SortBack();
    }
}
