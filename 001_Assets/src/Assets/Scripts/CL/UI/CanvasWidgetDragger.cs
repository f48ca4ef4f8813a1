/*
 * Drags a block across the canvas. A shadow snaps to the parent cell field's grid, and the move is
 * committed through MoveBlockCommand. Drag start records the start position and subscribes to
 * scroll-wheel and auto-scroll events, so the block keeps up with moving content; the shadow is
 * then moved next to the block. Drag end unsubscribes, checks the clamped final position against
 * the canvas bounds and returns the shadow inside the block. Right-button drags are ignored, and
 * pointer events forwarded by DraggingDetectionByPointersEvents drive the hand cursor and the
 * highlighter.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using CL.UI.BlockToolbar;


namespace Assets.Scripts.CL.UI
{
    public class CanvasWidgetDragger : DraggableSortedObject
    {
        [SerializeField] private Block          canvasWidget;
        
        [SerializeField] private ToolbarActivator toolbarActivator;

        [SerializeField] private RectTransform    shadow;
        [SerializeField] private GameObject       blockHighlighter;

        [SerializeField] private DraggingDetectionByPointersEvents draggingDetectionByPointersEvents;

        private Vector2 startPosition;
        private Vector2 shadowStartPosition;

        /// <summary>
        /// Shifts shorter than this count as no move.
        /// </summary>
        private const float TOLERANCE = 0.001f;
        
        private Vector2Int alreadyMovedInSteps;
        private Vector2    alreadyMovedInPixels;

        /// <summary>
        /// The last clamped content offset seen, used to turn each scroll event into a delta.
        /// </summary>
        private float contentPosY;
        private float canvasHeight;

        protected override void Awake()
        {
            base.Awake();

            // Routes the detector's enter, exit, down and up events to the handlers at the end of
            // this class.
            draggingDetectionByPointersEvents.InitAllActions(OnPointerEnter, OnPointerExit, OnPointerDown, OnPointerUp);
        }

        private void OnScrolled(Vector2 contentHeightAndPosY)
        {
            float deltaPos;

            // The new offset is clamped to 0..contentHeight-canvasHeight, and the block shifts by
            // how much the clamped offset changed. For a stored 100 and an in-range event y of
            // 160, the delta is 60 and the block's anchored y changes by -60.
            if (contentHeightAndPosY.y < 0f)
            {
                deltaPos    = -contentPosY;
                contentPosY = 0f;
            }
            else if (contentHeightAndPosY.y > contentHeightAndPosY.x - canvasHeight)
            {
                deltaPos    = contentHeightAndPosY.x - canvasHeight - contentPosY;
                contentPosY = contentHeightAndPosY.x - canvasHeight;
            }
            else
            {
                deltaPos    = contentHeightAndPosY.y - contentPosY;
                contentPosY = contentHeightAndPosY.y;
            }
            
            rectTransform.anchoredPosition += new Vector2(0f, -deltaPos);

            SetShadowPosition(false);
        }

        /// <summary>
        /// Uses the same clamp as OnScrolled but only stores the offset, so the next scroll event
        /// measures its delta from the current content position.
        /// </summary>
        private void ResetContentPos()
        {
            var contentHeightAndPosY = CanvasScrollRectController.Instance.ContentHeightAndPosY;
            var contentPos           = contentHeightAndPosY.y;

            if (contentPos < 0f)
            {
                contentPosY = 0f;
            }
            else if (contentPos > contentHeightAndPosY.x - canvasHeight)
            {
                contentPosY = contentHeightAndPosY.x - canvasHeight;
            }
            else
            {
                contentPosY = contentHeightAndPosY.y;
            }
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                return;
            }
            
            ResetContentPos();
            // canvasHeight is set here and used by the clamp in OnScrolled and in the later
            // ResetContentPos call.
            canvasHeight = CanvasCL.Instance.CanvasHeight;
            
            CanvasScrollRectController.Instance.OnScrolled += OnScrolled;
            
            
            alreadyMovedInSteps  = Vector2Int.zero;
            alreadyMovedInPixels = Vector2.zero;
            
            startPosition   = rectTransform.anchoredPosition;
            
            // Snapshot of the block's location before the move, stored on the block.
            canvasWidget.LocationBeforeModification = new InitialLocationOnCanvas(canvasWidget.Location);

            base.OnBeginDrag(eventData);

            // The shadow takes the block's size and position and is moved up to the block's
            // parent, so dragging the block does not carry the shadow along.
            shadow.sizeDelta = rectTransform.sizeDelta;

            shadow.gameObject.SetActive(true);
            shadow.SetParent(canvasWidget.transform.parent);
            shadow.position = rectTransform.position;

            shadowStartPosition = shadow.anchoredPosition;

            // Each auto-scroll step reports a pixel amount that AdaptPositionOnAutoScroll adds to
            // the block's y.
            CanvasCL.AutoScrollableCanvas
                    .StartAutoScrolling(AdaptPositionOnAutoScroll);

            // Applies the first drag step at once, so the block and shadow match the press
            // position.
            base.OnDrag(eventData);
            SetShadowPosition(false);

            // Runs again now that canvasHeight is set and the first step is applied.
            ResetContentPos();
            toolbarActivator.TryHide();
        }
        
        public override void OnDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                return;
            }
            
            base.OnDrag(eventData);
            SetShadowPosition(false);
            
            ResetContentPos();
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                return;
            }
            
            // Unsubscribing before the final placement stops scroll events from shifting the block
            // after this point.
            CanvasScrollRectController.Instance.OnScrolled -= OnScrolled;
            
            CanvasCL.AutoScrollableCanvas
                    .StopAutoScrolling(AdaptPositionOnAutoScroll);

            ApplyPositionOnEndDrag();
            
            base.OnEndDrag(eventData);

            // The shadow goes back under the block as its first child, so it is drawn behind the
            // block's other children.
            shadow.gameObject.SetActive(false);
            shadow.SetParent(canvasWidget.transform);
            shadow.transform.SetAsFirstSibling();

            canvasWidget.ParentCellField.TryCollapseContent();
            
            toolbarActivator.TryShowAndUpdateToolbarPosition();
        }

        private void AdaptPositionOnAutoScroll(Vector2 position, float delta)
        {
            rectTransform.anchoredPosition += new Vector2(0f, delta);

            SetShadowPosition(false);
        }

        private void SetShadowPosition(bool onEndDrag)
        {
            var shift = rectTransform.anchoredPosition - startPosition;
            // GetClampedSize snaps the raw pixel shift to the field grid and also gives that shift
            // in grid steps.
            var (clampedShift, alreadyMovedSteps) = canvasWidget.ParentCellField.GetClampedSize(shift, false);
            
            // If the step shift would put the block out of bounds, the shadow stays at its start
            // plus the pixels already moved. Otherwise it follows the clamped shift.
            if (canvasWidget.IsOutOfBoundsAfterShift(alreadyMovedSteps - this.alreadyMovedInSteps))
            {
                shadow.anchoredPosition = shadowStartPosition + this.alreadyMovedInPixels;
            }
            else
            {
                shadow.anchoredPosition = new Vector2(shadowStartPosition.x + clampedShift.x, shadowStartPosition.y + clampedShift.y);
            }
        }

        private void ApplyPositionOnEndDrag()
        {
            // Adds the pixels already moved into the start, so the final shift is measured from
            // there.
            startPosition += alreadyMovedInPixels;

            var shift = rectTransform.anchoredPosition - startPosition;
            var (finalShiftPixels, finalShiftSteps) = canvasWidget.ParentCellField.GetClampedSize(shift, false);

            // The placement is handed to MoveBlockCommand.Execute as a callback that returns
            // whether anything changed.
            MoveBlockCommand.Execute(() => ApplyPositionOnMainCanvas(finalShiftPixels, finalShiftSteps));
        }

        private bool ApplyPositionOnMainCanvas(Vector2 finalShiftPixels, Vector2Int finalShiftSteps)
        {
            // A final position outside the left and right canvas borders, or above y=0, snaps the
            // block back to its start and reports no change.
            if (!CheckCanvasXBound(startPosition + finalShiftPixels) ||
                !CheckUpperCanvasBound(startPosition + finalShiftPixels))
            {
                rectTransform.anchoredPosition = startPosition;
                
                return false;
            }

            // Both calls always run, so OnMoved sees the step shift even when the pixel shift is
            // under TOLERANCE. The result is true only when both report a change.
            var changePosition   = SetPosition(finalShiftPixels);
            var changeTasksDates = canvasWidget.OnMoved(finalShiftSteps);

            if (!changePosition)
            {
                return false;
            }

            return changeTasksDates;
        }

        /// <summary>
        /// Returns the field state with this widget's entry moved to the end and its position
        /// replaced by the drag start position.
        /// </summary>
        private List<(CanvasWidget canvasWidget, LocationOnCanvas location, Vector2 globalPosition)> GetFieldStateForCurrentWidget()
        {
            var fieldState = canvasWidget.ParentCellField.GetFieldState();

            var current = fieldState.First(s => s.canvasWidget == canvasWidget);

            fieldState.Remove(current);
            fieldState.Add((current.canvasWidget, current.location, startPosition));

            return fieldState;
        }

        //move object and return object's movement state (true = moved, false = still)
        private bool SetPosition(Vector2 shift)
        {
            rectTransform.anchoredPosition = startPosition + shift;

            // A shift of (0, 0.0005) counts as no move.
            return shift.magnitude >= TOLERANCE;
        }
        
        private bool CheckCanvasXBound(Vector2 newPosition)
        {
            // The block's whole width must fit strictly between the left and right borders.
            if (newPosition.x > CanvasCL.Instance.LeftBorder && newPosition.x + canvasWidget.Width < CanvasCL.Instance.RightBorder)
            {
                return true;
            }
            return false;
        }

        private bool CheckUpperCanvasBound(Vector2 newPosition)
        {
            // y must be 0 or below, which keeps the block from going above the canvas top.
            if (newPosition.y <= 0f)
            {
                return true;
            }

            return false;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                return;
            }
            
            // Sets the closed-hand cursor with the lock flag on, and the release handler clears
            // the flag.
            CursorChanger.Instance.SetCursorWithLocking(CursorChanger.CursorType.CloseHand, true);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                return;
            }
            
            // fullyExited means the pointer was off the block at release: the cursor goes back to
            // default and the highlight is removed. Otherwise the open hand shows again.
            if (eventData.fullyExited)
            {
                CursorChanger.Instance.SetCursorWithLocking(CursorChanger.CursorType.Default, false);
                blockHighlighter.SetActive(false);
            }
            else
            {
                CursorChanger.Instance.SetCursorWithLocking(CursorChanger.CursorType.OpenHand, false);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The highlighter is toggled from CursorChanger's callback, not directly.
            CursorChanger.Instance.TrySetCursorWithCallback(CursorChanger.CursorType.OpenHand, () =>
            {
                blockHighlighter.SetActive(true);
            });
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            CursorChanger.Instance.TrySetCursorWithCallback(CursorChanger.CursorType.Default, () =>
            {
                blockHighlighter.SetActive(false);
            });
        }
    }
}
