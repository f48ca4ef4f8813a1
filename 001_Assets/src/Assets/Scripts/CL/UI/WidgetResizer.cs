/*
 * Connects a generic RectResizer drag to a widget laid out on a cell grid, by handing the resizer
 * callbacks that run before and after each drag phase. While dragging, the widget fades, a shadow
 * rect previews the size snapped to cells, and auto-scrolling or scroll-rect movement is folded
 * into the drag shift through autoScrolledHeight and contentPosY. On release, the final size is
 * snapped through the parent CellField inside ResizeBlockCommand, which then notifies the resizing
 * and scaling elements. Subclasses decide the bounds check, how the shadow is anchored and whether
 * vertical resizing is allowed. Init must run before any drag starts.
 */
using CL.UI.Resizers;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public abstract class WidgetResizer : MonoBehaviour
    {
        [SerializeField] protected RectResizer rectResizer = null;

        protected IWidget widget = null;
        private RectTransform widgetRect = null;

        private List<IResizing> resizingElements = null;
        private List<IScaling> scallingElements = null;

        protected RectTransform shadow = null;
        private CanvasGroup canvasGroup = null;

        private const float DRAGGING_ALPHA = 0.65f;

        /// <summary>
        /// Total vertical distance the canvas has auto-scrolled during the current drag; it is
        /// reset when a drag begins and subtracted from every pointer shift.
        /// </summary>
        private float autoScrolledHeight = 0;

        private const int EMPTY_ROWS_UNDER_BLOCK = 3;

        /// <summary>
        /// Last known scroll-content position, clamped to the scrollable range, used to turn
        /// OnScrolled reports into deltas.
        /// </summary>
        private float contentPosY = 0;
        private float canvasHeight = 0;

        public void Init(IWidget widget, List<IResizing> resizingElements, List<IScaling> scallingElements, RectTransform shadow, 
            CanvasGroup canvasGroup)
        {
            // widgetRect must be set before InitRectResizer, which passes it to rectResizer.Init;
            // in the other order the resizer would receive null.
            widgetRect = widget.WidgetRect;

            InitRectResizer(widget);           
            this.widget = widget;

            this.resizingElements = resizingElements;
            this.scallingElements = scallingElements;

            this.shadow = shadow;
            this.canvasGroup = canvasGroup;
        }

        private void InitRectResizer(IWidget widget)
        {
            // The bounds delegate reports the screen size with two zero values; the remaining
            // delegates are this class's drag hooks plus the widget's minimal size.
            rectResizer.Init(widgetRect, () => (Screen.width, Screen.height, 0, 0),
                BeforeOnBeginDrag, AfterOnBeginDrag,
                BeforeOnEndDrag, AfterOnEndDrag,
                AfterOnDrag,
                BeforeUpdatePositions, AfterUpdatePositions,
                BeforeSettingVerticalChangesOnBottomSide,
                widget.GetMinimalSize);
        }

        /// <summary>
        /// Only when vertical resizing is allowed does this capture the scroll position and canvas
        /// height and subscribe to OnScrolled; BeforeOnEndDrag unsubscribes under the same
        /// condition, so the pair stays balanced only if CanResizeVertically does not change during
        /// a drag.
        /// </summary>
        private void BeforeOnBeginDrag()
        {
            if (CanResizeVertically)
            {
                ResetContentPos();
                canvasHeight = CanvasCL.Instance.CanvasHeight;
                CanvasScrollRectController.Instance.OnScrolled += OnScrolled;
            }

            // Moving the widget to last sibling draws it above the other widgets while it is being
            // resized.
            widgetRect.SetAsLastSibling();

            foreach (IScaling scalable in scallingElements)
            {
                scalable.OnScalingStarted();
            }
        }

        /// <summary>
        /// The shadow starts at the widget's current size and becomes visible, the widget drops to
        /// 0.65 alpha, and auto-scroll offsets start again from zero.
        /// </summary>
        private void AfterOnBeginDrag()
        {           
            SetAnchorsAndPivotToShadow();

            shadow.sizeDelta = widgetRect.sizeDelta;
            shadow.gameObject.SetActive(true);

            canvasGroup.alpha = DRAGGING_ALPHA;

            autoScrolledHeight = 0;
            CanvasCL.AutoScrollableCanvas.StartAutoScrolling(AdaptOnAutoScroll);
        }

        private void BeforeOnEndDrag()
        {
            // Auto-scrolling is stopped before the final changes are applied, so AdaptOnAutoScroll
            // can no longer move the rect during ApplyFinishChanges.
            CanvasCL.AutoScrollableCanvas.StopAutoScrolling(AdaptOnAutoScroll);

            if (CanResizeVertically)
            {
                CanvasScrollRectController.Instance.OnScrolled -= OnScrolled;
            }
        }

        private void AfterOnEndDrag()
        {
            var sizeChanges = (false, Vector2.zero);

            // The first delegate applies the snapped size and returns whether anything changed;
            // the second notifies the resizing and scaling elements.
            ResizeBlockCommand.Execute(() =>
            {
                sizeChanges = ApplyFinishChanges();

                return sizeChanges.Item1;
            }, (resizables, scalables) =>
            {
                foreach (IResizing resizable in resizables)
                {
                    resizable.OnWindowResized();
                }

                foreach (IScaling scalable in scalables)
                {
                    scalable.OnScalingEnded();
                }
            },
            widget.GetID(), resizingElements, scallingElements);

            shadow.gameObject.SetActive(false);
            canvasGroup.alpha = 1;

            ResetContentPos();
        }

        /// <summary>
        /// Re-snaps the shadow on every drag frame and re-reads the scroll position, so the next
        /// OnScrolled delta is measured from this frame.
        /// </summary>
        private void AfterOnDrag()
        {
            RoundShadowSize();
            ResetContentPos();
        }

        /// <summary>
        /// Removes scrolled distance from the pointer shift so it is measured against the content;
        /// for example a shift of (0, 100) with autoScrolledHeight 40 becomes (0, 60).
        /// </summary>
        private Vector2 BeforeUpdatePositions(Vector2 shift)
        {
            shift -= new Vector2(0, autoScrolledHeight);
            return shift;
        }

        private void AfterUpdatePositions()
        {
            foreach (IResizing resizable in resizingElements)
            {
                resizable.OnWindowResized();
            }
        }

        /// <summary>
        /// Grows the cell field before a bottom-edge height change is applied.
        /// </summary>
        private void BeforeSettingVerticalChangesOnBottomSide(float height)
        {
            CheckHeight(height);
        }

        /// <summary>
        /// Each pixel change since drag start (left edge, top edge, width, height) is snapped by
        /// GetClampedSize, which yields a snapped pixel amount and an integer step count. The full
        /// size is also snapped with the true flag to get step counts for IsInBounds. Out of
        /// bounds, the start rect is restored and no change is reported. Otherwise the snapped
        /// deltas are applied, but the widget is notified and a change reported only when the width
        /// or height changes by at least one step.
        /// </summary>
        private (bool, Vector2) ApplyFinishChanges()
        {
            CellField cellField = widget.GetParentCellField();

            var (deltaX, deltaPosX) = cellField.GetClampedSize(widgetRect.offsetMin.x - rectResizer.offsetMinOnStart.x, false);
            var (deltaY, deltaPosY) = cellField.GetClampedSize(widgetRect.offsetMax.y - rectResizer.offsetMaxOnStart.y, false);

            var (sizeX, sizeDeltaX) = cellField.GetClampedSize(widgetRect.sizeDelta.x - rectResizer.sizeDeltaOnStart.x, false);
            var (sizeY, sizeDeltaY) = cellField.GetClampedSize(widgetRect.sizeDelta.y - rectResizer.sizeDeltaOnStart.y, false);

            var (_, steps) = cellField.GetClampedSize(widgetRect.sizeDelta, true);

            if (!IsInBounds(steps))
            {
                widgetRect.offsetMin = rectResizer.offsetMinOnStart;
                widgetRect.offsetMax = rectResizer.offsetMaxOnStart;
                widgetRect.sizeDelta = rectResizer.sizeDeltaOnStart;

                return (false, Vector2.zero);
            }

            widgetRect.offsetMin = rectResizer.offsetMinOnStart + new Vector2(deltaX, 0);
            widgetRect.offsetMax = rectResizer.offsetMaxOnStart + new Vector2(0, deltaY);
            
            widgetRect.sizeDelta = new Vector2(rectResizer.sizeDeltaOnStart.x + sizeX, rectResizer.sizeDeltaOnStart.y + sizeY);

            if (sizeDeltaX != 0 || sizeDeltaY != 0)
            {
                widget.OnResizedInSteps(new Vector2Int(deltaPosX, deltaPosY), new Vector2Int(sizeDeltaX, sizeDeltaY));
            }
            else
            {
                return (false, Vector2.zero);
            }

            return (true, new Vector2(sizeX, sizeY));
        }

        /// <summary>
        /// The shadow previews the size snapped to cells, or falls back to the drag-start size when
        /// that snapped size is out of bounds.
        /// </summary>
        private void RoundShadowSize()
        {
            var (sizeDelta, steps) = widget.GetParentCellField().GetClampedSize(widgetRect.sizeDelta, true);

            if (!IsInBounds(steps))
            {
                shadow.sizeDelta = rectResizer.sizeDeltaOnStart;
            } 
            else
            {
                shadow.sizeDelta = sizeDelta;
            }            
        }

        /// <summary>
        /// Converts the new height to cells and asks the field to hold the widget's row, its height
        /// and three empty rows; for example PosY 5 with a height of 4 cells requests 12 rows.
        /// </summary>
        private void CheckHeight(float newHeight)
        {
            int y = widget.GetLocation().PosY;
            Vector2Int newCellsHeight = CanvasCL.Instance.CurrentCellField.PixelsToCells(20, newHeight, true);

            CanvasCL.Instance.CurrentCellField.BecomeHigherIfNeeded(y + newCellsHeight.y + EMPTY_ROWS_UNDER_BLOCK);
        }

        protected abstract bool IsInBounds(Vector2 stepSize);
        protected abstract void SetAnchorsAndPivotToShadow();

        /// <summary>
        /// Accumulates the scrolled distance for BeforeUpdatePositions, shifts the vertically
        /// allowed rect by the same amount, recomputes positions for the given pointer and re-snaps
        /// the shadow.
        /// </summary>
        private void AdaptOnAutoScroll(Vector2 position, float delta)
        {
            autoScrolledHeight += delta;

            rectResizer.UpdateVerticalAllowedRectByDelta(delta);
            rectResizer.TryUpdatePositions(position);

            RoundShadowSize();
        }

        /// <summary>
        /// x carries the content height and y its position; y is clamped to the range 0 to height
        /// minus canvasHeight, and the change from contentPosY is passed on negated. For example,
        /// from 100 to 130 within range gives a delta of 30, sent as -30; a y of -5 gives a delta
        /// of -100 and resets contentPosY to 0.
        /// </summary>
        private void OnScrolled(Vector2 contentHeightAndPosY)
        {
            float deltaContentY;

            if (contentHeightAndPosY.y < 0)
            {
                deltaContentY = -contentPosY;
                contentPosY = 0;
            }
            else if (contentHeightAndPosY.y > contentHeightAndPosY.x - canvasHeight)
            {
                deltaContentY = (contentHeightAndPosY.x - canvasHeight) - contentPosY;
                contentPosY = contentHeightAndPosY.x - canvasHeight;
            }
            else
            {
                deltaContentY = contentHeightAndPosY.y - contentPosY;
                contentPosY = contentHeightAndPosY.y;
            }

            AdaptOnAutoScroll(Input.mousePosition, -deltaContentY);
        }

        /// <summary>
        /// Applies the same clamp as OnScrolled but reports no delta, rebasing contentPosY without
        /// moving the rect.
        /// </summary>
        private void ResetContentPos()
        {
            var contentHeightAndPosY = CanvasScrollRectController.Instance.ContentHeightAndPosY;

            float posY = contentHeightAndPosY.y;
            if (posY < 0)
            {
                contentPosY = 0;
            }
            else if (posY > contentHeightAndPosY.x - canvasHeight)
            {
                contentPosY = contentHeightAndPosY.x - canvasHeight;
            }
            else
            {
                contentPosY = contentHeightAndPosY.y;
            }
        }

        protected abstract bool CanResizeVertically { get; }
    }
}
