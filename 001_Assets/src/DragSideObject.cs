/*
 * Resizes a UI rectangle when the user drags one of its sides or a corner handle. Every resize
 * writes the same length to both axes, so width and height stay equal. Start runs SetUp, which
 * picks the axes and a size function for the configured direction. Side drags go through OnDrag
 * and OnEndDrag, and corner drags arrive through changePivot callbacks wired in SetUp. During a
 * drag, sizes below 100 are not applied, and at the end an overshoot is snapped to maxSizeSide
 * while a width under 100 is raised to 100.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class DragSideObject :
    MouseEventDragObject
{
    /// <summary>
    /// Upper limit for the side length; SetLimitDirection replaces it, and OnDrag, OnEndDrag and
    /// SetMaxSizeCurrentRectTR clamp or snap to it.
    /// </summary>
    private float maxSizeSide = 1080;

    public DragDirection Direction => direction;

    public RectTransform.Axis CurrentAxis { get; protected set; }

    public Rect CurrentRect => currentRect();

    private float CurrentRectWidth => CurrentRect.width;

    private float CurrentRectHeight => CurrentRect.height;

    [SerializeField]
    private DragDirection direction;
    [SerializeField]
    private ChangePivot changePivot;
    /// <summary>
    /// The other axis; SetDragObjSize writes the same size to it as to CurrentAxis.
    /// </summary>
    private RectTransform.Axis invertCurrentAxis;
    private Func<Rect> currentRect;
    /// <summary>
    /// Maps a pointer delta to a new side length; the bool is true for a corner drag and false for
    /// a side drag. It is assigned once in SetUp for one of the four directions, and no function is
    /// assigned for any other value.
    /// </summary>
    private Func<Vector2, bool, float> currentChangedValue;
    /// <summary>
    /// Must be set through SetBlockedFunc before the first side drag, since OnDrag calls it without
    /// a null check; while it returns true, side drags may only keep or shrink the size.
    /// </summary>
    private Func<bool> blockedDrag;

    /// <summary>
    /// onDragCorner and endDragCorner are read when the events fire, so they can be set after
    /// Start; they must be set before the first corner drag reaches them.
    /// </summary>
    protected Action<PointerEventData> beginDragCorner;
    protected Action<PointerEventData> onDragCorner;
    protected Action<PointerEventData> endDragCorner;

    private void Start()
    {
        SetUp();
    }

    private void SetUp()
    {
        // Reads the live rect on each call, so CurrentRectWidth and CurrentRectHeight reflect the
        // latest resize.
        currentRect = () => rectTransform.rect;
        switch (direction)
        {
            case DragDirection.HorizontalLeft:
                CurrentAxis = RectTransform.Axis.Horizontal;
                invertCurrentAxis = RectTransform.Axis.Vertical;
                // Left edge: a side drag grows the rect as the pointer moves left, e.g. width 300
                // and delta.x -20 give 320. A corner drag whose x and y share a sign leaves the
                // width as is; otherwise the larger of |x| and |y| is added when x >= 0 and
                // subtracted when x < 0, e.g. delta (10, -4) gives 310.
                currentChangedValue = (value, bisector) =>
                {
                    if (bisector)
                    {
                        if (value.x < 0 && value.y < 0 || value.x > 0 && value.y > 0)
                            return CurrentRectWidth;

                        var height = LengthCornerDrag(value);

                        return value.x >= 0 ? CurrentRectWidth + height : CurrentRectWidth - height;
                    }
                    return CurrentRectWidth - value.x;
                };
                break;
            case DragDirection.HorizontalRight:
                CurrentAxis = RectTransform.Axis.Horizontal;
                invertCurrentAxis = RectTransform.Axis.Vertical;
                // Right edge mirrors the left: a side drag adds delta.x, and a corner drag is
                // ignored when x and y have opposite signs.
                currentChangedValue = (value, bisector) =>
                {
                    if (bisector)
                    {
                        if (value.x < 0 && value.y > 0 || value.x > 0 && value.y < 0)
                            return CurrentRectWidth;

                        var height = LengthCornerDrag(value);

                        return value.x >= 0 ? CurrentRectWidth + height : CurrentRectWidth - height;
                    }
                    return CurrentRectWidth + value.x;
                };
                break;
            case DragDirection.VerticalUp:
                CurrentAxis = RectTransform.Axis.Vertical;
                invertCurrentAxis = RectTransform.Axis.Horizontal;
                // Up: a side drag adds delta.y to the current width; a corner drag with x and y of
                // the same sign is ignored, otherwise x >= 0 shrinks by the larger component and x
                // < 0 grows by it.
                currentChangedValue = (value, bisector) =>
                {
                    if (bisector)
                    {
                        if (value.x > 0 && value.y > 0 || value.x < 0 && value.y < 0)
                            return CurrentRectWidth;

                        var height = LengthCornerDrag(value);

                        return value.x >= 0 ? CurrentRectWidth - height : CurrentRectWidth + height;
                    }

                    return CurrentRectWidth + value.y;
                };
                break;
            case DragDirection.VerticalDown:
                CurrentAxis = RectTransform.Axis.Vertical;
                invertCurrentAxis = RectTransform.Axis.Horizontal;
                // Down: a side drag subtracts delta.y, e.g. width 300 and delta.y -15 give 315; a
                // corner drag is ignored when x and y have opposite signs.
                currentChangedValue = (value, bisector) =>
                {
                    if (bisector)
                    {
                        if (value.x > 0 && value.y < 0 || value.x < 0 && value.y > 0)
                            return CurrentRectWidth;

                        var height = LengthCornerDrag(value);

                        return value.x >= 0 ? CurrentRectWidth - height : CurrentRectWidth + height;
                    }

                    return CurrentRectWidth - value.y;
                };
                break;
            default:
                break;
        }

        // Passes the value beginDragCorner holds at this moment, so SetBeginDragCorner must be
        // called before Start for it to reach changePivot.
        changePivot.SetBeginDragAction(beginDragCorner);
        changePivot.SetDragAction(OnDragCorner);
        // Ending a corner drag first runs this object's end-of-drag correction, then
        // endDragCorner.
        changePivot.SetEndDragAction((data) =>
        {
            OnEndDrag(data);
            endDragCorner(data);
        });
    }

    /// <summary>
    /// Returns the larger absolute component, e.g. delta (-3, 7) gives 7, used as the step for
    /// corner drags.
    /// </summary>
    private float LengthCornerDrag(Vector2 delta)
    {
        var x = Math.Abs(delta.x);
        var y = Math.Abs(delta.y);

        return x > y ? x : y;
    }

    public void SetBeginDragCorner(Action<PointerEventData> action)
    {
        beginDragCorner = action;
    }

    public void SetOnDragCorner(Action<PointerEventData> action)
    {
        onDragCorner = action;
    }

    public void SetEndDragCorner(Action<PointerEventData> action)
    {
        endDragCorner = action;
    }

    public void SetLimitDirection(float sideSize)
    {
        maxSizeSide = sideSize;
    }

    public void SetMaxSizeCurrentRectTR()
    {
        SetDragObjSize(maxSizeSide);
    }

    public void SetBlockedFunc(Func<bool> blocked)
    {
        blockedDrag = blocked;
    }


    /// <summary>
    /// A result above changePivot.CurrentMaxWidth that would also grow the rect drops the event
    /// entirely, so onDragCorner is not called; a result under 100 is not applied but is still
    /// reported.
    /// </summary>
    public void OnDragCorner(PointerEventData eventData)
    {
        var newSize = currentChangedValue(eventData.delta, true);

        if (newSize > changePivot.CurrentMaxWidth && CheckIncreaseSize(newSize))
            return;

        if (newSize >= 100)
            SetDragObjSize(newSize);

        onDragCorner(eventData);
    }

    /// <summary>
    /// At or past maxSizeSide with the pointer moving outward, the size is held at the limit;
    /// otherwise the new size is applied unless blockedDrag forbids growth, and results under 100
    /// are dropped. onDragAction runs in every case.
    /// </summary>
    public override void OnDrag(PointerEventData eventData)
    {
        if (blockedDrag() == false && ReachedLimitDirection(eventData.delta))
            SetDragObjSize(maxSizeSide);
        else
        {
            var newSize = currentChangedValue(eventData.delta, false);

            if (blockedDrag() == false || !CheckIncreaseSize(newSize))
            {
                if (newSize >= 100)
                    SetDragObjSize(newSize);
            }
        }

        onDragAction(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);
        if (eventData == null)
            return;

        // CheckIncreaseSize(maxSizeSide) is false when the rect is at or above the limit, so an
        // overshoot is set back to maxSizeSide; otherwise a width under 100 is raised to 100.
        // onDragAction receives null after either correction.
        if (!CheckIncreaseSize(maxSizeSide))
        {
            SetDragObjSize(maxSizeSide);
            onDragAction?.Invoke(null);
        }
        else if (CurrentRect.width < 100)
        {
            SetDragObjSize(100);
            onDragAction?.Invoke(null);
        }
    }

    /// <summary>
    /// Writing the same size to both axes keeps the rect square after each resize.
    /// </summary>
    private void SetDragObjSize(float size)
    {
        rectTransform.SetSizeWithCurrentAnchors(CurrentAxis, size);
        rectTransform.SetSizeWithCurrentAnchors(invertCurrentAxis, size);
    }

    /// <summary>
    /// True when value exceeds the current size on CurrentAxis, meaning applying it would grow the
    /// rect; e.g. height 200 and value 250 on the vertical axis give true.
    /// </summary>
    private bool CheckIncreaseSize(float value)
    {
        return CurrentAxis switch
        {
            RectTransform.Axis.Horizontal => CurrentRectWidth < value,
            RectTransform.Axis.Vertical => CurrentRectHeight < value,
            _ => false,
        };
    }

    /// <summary>
    /// Each bracket reduces to a sign test, e.g. for HorizontalLeft width - dx &gt; width holds
    /// exactly when dx &lt; 0. The result is therefore true when the rect is at the limit and the
    /// pointer moves outward for that edge.
    /// </summary>
    private bool ReachedLimitDirection(Vector2 delta)
    {
        return direction switch
        {
            DragDirection.HorizontalLeft => CurrentRectWidth >= maxSizeSide && (CurrentRectWidth - delta.x > CurrentRectWidth || delta.x < 0),
            DragDirection.HorizontalRight => CurrentRectWidth >= maxSizeSide && (CurrentRectWidth + delta.x > CurrentRectWidth || delta.x >= 0),
            DragDirection.VerticalUp => CurrentRectWidth >= maxSizeSide && (CurrentRectWidth + delta.y > CurrentRectWidth || delta.y >= 0),
            DragDirection.VerticalDown => CurrentRectWidth >= maxSizeSide && (CurrentRectWidth - delta.y > CurrentRectWidth || delta.y < 0),
            _ => false,
        };
    }

    public void SetCornerCursor(Texture2D texture)
    {
        changePivot.SetTargetCursor(texture);
    }
}
