/*
 * Resizes a RectTransform by dragging one of its edges. It measures the pointer's movement from
 * the press point and turns it into changes of sizeDelta or offsets relative to the values
 * recorded when the drag starts. OnBeginDrag gathers everything a drag needs: the
 * screen-to-1920x1080 scale, the minimum size and outer limits from the callbacks passed to Init,
 * the window's screen corners, and from these the bands the pointer may move within. Each OnDrag
 * calls the subclass's TryUpdatePositions, which picks the axes and clamps the pointer before
 * calling UpdatePositions.
 */
using Assets.Scripts.CL;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CL.UI.Resizers
{
    public abstract class RectResizer : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Scratch buffer shared by every resizer. Only corners 0 and 2 are converted to screen
        /// points, and the buffer is read only within OnBeginDrag.
        /// </summary>
        private static Vector3[] windowWorldCorners = new Vector3[4];
        
        [SerializeField] protected Image imageOfResizer;
        [SerializeField] protected bool leftSide;
        [SerializeField] protected bool bottomSide;
        [SerializeField] private CursorChanger.CursorType cursorType;
        [SerializeField] private DraggingDetectionByPointersEvents draggingDetectionByPointersEvents;

        /// <summary>
        /// Static, so it is cleared from the start to the end of any resizer's drag. While cleared,
        /// it blocks hover cursor and highlight changes on all resizers.
        /// </summary>
        private static bool enableResizersGlobally = true;
        
        /// <summary>
        /// Scales screen pixels to a 1920x1080 reference. On a 960-pixel-wide screen, x is 2, so a
        /// 10-pixel pointer move changes the width by 20.
        /// </summary>
        private Vector2 resolutionCoefficients;

        protected RectTransform resizingRect;
        protected float minimumWidth;
        protected float minimumHeight;
        
        protected float maximumHorizontalLimit;
        protected float maximumVerticalLimit;

        protected float minVerticalLimit;
        protected float minHorizontalLimit;

        /// <summary>
        /// Screen-space bands the pointer may reach. Each band spans the whole screen on the other
        /// axis, so it limits only one coordinate.
        /// </summary>
        protected Rect verticalAllowedRect;
        protected Rect horizontalAllowedRect;

        public bool LeftSide => leftSide;
        public bool BottomSide => bottomSide;
        public Vector2 startDragPosition { get; private set; }
        public Vector2 sizeDeltaOnStart { get; private set; }
        public Vector2 offsetMinOnStart { get; private set; }
        public Vector2 offsetMaxOnStart { get; private set; }

        /// <summary>
        /// Yields, in screen pixels, the maximum x, maximum y, minimum x and minimum y of the area
        /// the window may occupy.
        /// </summary>
        private System.Func<(float maximumHorizontalLimit, float maximumVerticalLimit, float minHorizontalLimit,
            float minVerticalLimit)> gettingAllowedRectLimits;

        /// <summary>
        /// Hooks default to no-ops, and beforeUpdatePositions defaults to identity, so stages left
        /// unset by a shorter Init overload do nothing.
        /// </summary>
        private System.Action beforeOnBeginDrag = () => { };
        private System.Action afterOnBeginDrag = () => { };
        private System.Action beforeOnEndDrag = () => { };
        private System.Action afterOnEndDrag = () => { };
        private System.Action afterOnDrag = () => { };
        private System.Func<Vector2, Vector2> beforeUpdatePositions = data => data;
        private System.Action afterUpdatePositions = () => { };
        private System.Action<float> beforeSettingVerticalChangesOnBottomSide = sizeDelta => { };
        private System.Func<Vector2> getMinimalSize = () => Vector2.zero;

        private const float DEFAULT_WIDTH = 1920;
        private const float DEFAULT_HEIGHT = 1080;

        private void Awake()
        {
            InitDraggerViaPointerByActions();
        }

        private void InitDraggerViaPointerByActions()
        {
            draggingDetectionByPointersEvents.InitOnEnterAction(OnPointerEnter);
            draggingDetectionByPointersEvents.InitOnExitAction(OnPointerExit);
            draggingDetectionByPointersEvents.InitOnUpAction(OnPointerUp);
        }

        /// <summary>
        /// Must run before any drag. A later call to a shorter overload replaces only the delegates
        /// it takes, so hooks set by an earlier call stay in place.
        /// </summary>
        public void Init(RectTransform resizingRect, System.Func<(float, float, float, float)> gettingAllowedRectLimits,
            System.Func<Vector2> getMinimalSize)
        {
            this.resizingRect = resizingRect;
            this.gettingAllowedRectLimits = gettingAllowedRectLimits;
            this.getMinimalSize = getMinimalSize;
        }

        public void Init(RectTransform resizingRect, System.Func<(float, float, float, float)> gettingAllowedRectLimits,
            System.Func<Vector2> getMinimalSize, System.Action afterOnEndDrag)
        {
            Init(resizingRect, gettingAllowedRectLimits, getMinimalSize);
            this.afterOnEndDrag = afterOnEndDrag;
        }

        public void Init(RectTransform resizingRect, System.Func<(float, float, float, float)> gettingAllowedRectLimits,
            System.Action beforeOnBeginDrag, System.Action afterOnBeginDrag, System.Action beforeOnEndDrag,
            System.Action afterOnEndDrag, System.Action afterOnDrag,
            System.Func<Vector2, Vector2> beforeUpdatePositions, System.Action afterUpdatePositions,
            System.Action<float> beforeSettingVerticalChangesOnBottomSide, System.Func<Vector2> getMinimalSize)
        {
            Init(resizingRect, gettingAllowedRectLimits, getMinimalSize, afterOnEndDrag);
            this.beforeOnBeginDrag = beforeOnBeginDrag;
            this.afterOnBeginDrag = afterOnBeginDrag;
            this.beforeOnEndDrag = beforeOnEndDrag;
            this.afterOnDrag = afterOnDrag;
            this.beforeUpdatePositions = beforeUpdatePositions;
            this.afterUpdatePositions = afterUpdatePositions;
            this.beforeSettingVerticalChangesOnBottomSide = beforeSettingVerticalChangesOnBottomSide;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            beforeOnBeginDrag();
            resolutionCoefficients =
                new Vector2(DEFAULT_WIDTH / Screen.width, DEFAULT_HEIGHT / Screen.height);

            var minimalSize = getMinimalSize();
            minimumWidth = minimalSize.x;
            minimumHeight = minimalSize.y;

            (float maximumHorizontalLimit, float maximumVerticalLimit, float minHorizontalLimit,
                float minVerticalLimit) = gettingAllowedRectLimits();

            this.maximumHorizontalLimit = maximumHorizontalLimit;
            this.maximumVerticalLimit = maximumVerticalLimit;

            this.minHorizontalLimit = minHorizontalLimit;
            this.minVerticalLimit = minVerticalLimit;

            enableResizersGlobally = false;
            
            resizingRect.GetWorldCorners(windowWorldCorners);

            windowWorldCorners[0] = Camera.main.WorldToScreenPoint(windowWorldCorners[0]);
            windowWorldCorners[2] = Camera.main.WorldToScreenPoint(windowWorldCorners[2]);

            // Limits, minimum size and corners must all be set before this point, because both
            // band methods read them.
            SetVerticalAllowedRect();
            SetHorizontalAllowedRect();

            // The press position is the reference for the whole drag, so movement made before the
            // drag threshold was crossed also counts.
            startDragPosition = eventData.pressPosition;
            sizeDeltaOnStart = resizingRect.sizeDelta;
            offsetMinOnStart = resizingRect.offsetMin;
            offsetMaxOnStart = resizingRect.offsetMax;

            CursorChanger.Instance.SetCursorWithLocking(cursorType, true);
            afterOnBeginDrag();
        }

        public abstract void TryUpdatePositions(Vector2 pointerPosition);

        public void OnEndDrag(PointerEventData eventData)
        {
            beforeOnEndDrag();
            CursorChanger.Instance.SetCursorWithLocking(CursorChanger.CursorType.Default, false);
            enableResizersGlobally = true;
            afterOnEndDrag();
        }

        public void OnDrag(PointerEventData eventData)
        {
            TryUpdatePositions(eventData.position);
            afterOnDrag();
        }

        protected void UpdatePositions(Vector2 eventDataPosition, bool horizontal, bool vertical)
        {
            // The offset is start minus current. Dragging 50 pixels right and 30 up gives (-50,
            // -30), which each Set method subtracts or adds as its side needs.
            var targetPosition = startDragPosition - eventDataPosition;

            targetPosition = beforeUpdatePositions(targetPosition);

            if (horizontal)
                SetHorizontalChanges(targetPosition.x);

            if (vertical)
                SetVerticalChanges(targetPosition.y);

            afterUpdatePositions();
        }

        private void SetHorizontalChanges(float horizontalShift)
        {
            // The left side moves offsetMin.x. Dragging 50 pixels left gives a shift of 50, which
            // lowers offsetMin.x by 50 times the x coefficient and pushes the left edge out. The
            // right side changes sizeDelta.x instead, so dragging right widens the rect.
            if (leftSide)
            {
                resizingRect.offsetMin = new Vector2(offsetMinOnStart.x - horizontalShift * resolutionCoefficients.x,
                    resizingRect.offsetMin.y);
            }
            else
            {
                resizingRect.sizeDelta = new Vector2(sizeDeltaOnStart.x - horizontalShift * resolutionCoefficients.x,
                    resizingRect.sizeDelta.y);
            }
        }

        private void SetVerticalChanges(float verticalShift)
        {
            if (bottomSide)
            {
                // The bottom side changes height. Dragging 30 pixels down gives a shift of +30,
                // which adds 30 times the y coefficient; the hook sees this value before it is
                // applied. The top side moves offsetMax.y, so dragging up raises the top edge.
                var sizeDelta = sizeDeltaOnStart.y + verticalShift * resolutionCoefficients.y;
                beforeSettingVerticalChangesOnBottomSide(sizeDelta);
                resizingRect.sizeDelta = new Vector2(resizingRect.sizeDelta.x, sizeDelta);
            }
            else
            {
                resizingRect.offsetMax = new Vector2(resizingRect.offsetMax.x,
                    offsetMaxOnStart.y - verticalShift * resolutionCoefficients.y);
            }
        }

        private void SetVerticalAllowedRect()
        {
            // The bottom band runs from the lower limit up to minimumHeight below the window's
            // top: a top of 800, minimumHeight 100 and lower limit 50 give y 50..700. The top band
            // runs from minimumHeight above the window's bottom up to the upper limit.
            if (bottomSide)
                verticalAllowedRect = new Rect(0, minVerticalLimit,
                    Screen.width, windowWorldCorners[2].y - minimumHeight - minVerticalLimit);
            else
                verticalAllowedRect = new Rect(0, windowWorldCorners[0].y + minimumHeight,
                    Screen.width, maximumVerticalLimit - (windowWorldCorners[0].y + minimumHeight));
        }

        private void SetHorizontalAllowedRect()
        {
            // The same rule applies horizontally. The left band ends minimumWidth left of the
            // right edge, and the right band starts minimumWidth right of the left edge.
            if (leftSide)
                horizontalAllowedRect = new Rect(minHorizontalLimit,
                    0, windowWorldCorners[2].x - minimumWidth - minHorizontalLimit, Screen.height);
            else
                horizontalAllowedRect = new Rect(windowWorldCorners[0].x + minimumWidth,
                    0, maximumHorizontalLimit - (windowWorldCorners[0].x + minimumWidth), Screen.height);
        }

        /// <summary>
        /// Moves only the end of the band that depends on the window's position. For the bottom
        /// side the band's top drops by delta; for the top side its bottom drops by delta.
        /// </summary>
        public void UpdateVerticalAllowedRectByDelta(float delta)
        {
            if (bottomSide)
                verticalAllowedRect.max -= new Vector2(0, delta);
            else
                verticalAllowedRect.min -= new Vector2(0, delta);
        }

        private void OnPointerEnter(PointerEventData eventData)
        {
            // Hovering changes the cursor, and the highlight through CursorChanger's callback,
            // only while no resizer is dragging.
            if (enableResizersGlobally)
                CursorChanger.Instance.TrySetCursorWithCallback(cursorType, HighlightResizingSides);
        }

        private void OnPointerExit(PointerEventData eventData)
        {
            if (enableResizersGlobally)
                CursorChanger.Instance.TrySetCursorWithCallback(CursorChanger.CursorType.Default, DimResizingSides);
        }

        private void OnPointerUp(PointerEventData eventData)
        {
            // Resets the cursor and dims only once the pointer has left the object and its
            // children, without checking the global flag.
            if (eventData.fullyExited)
            {
                CursorChanger.Instance.TrySetCursor(CursorChanger.CursorType.Default);
                DimResizingSides();
            }
        }

        /// <summary>
        /// Only alpha changes, so the image keeps its colour and is fully opaque when highlighted
        /// and fully transparent when dimmed.
        /// </summary>
        protected virtual void HighlightResizingSides()
        {
            imageOfResizer.color =
                new Color(imageOfResizer.color.r, imageOfResizer.color.g, imageOfResizer.color.b, 1f);
        }

        protected virtual void DimResizingSides()
        {
            imageOfResizer.color =
                new Color(imageOfResizer.color.r, imageOfResizer.color.g, imageOfResizer.color.b, 0f);
        }
    }
}
