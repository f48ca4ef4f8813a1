/*
 * Resizes the native window when one of its edges or corners is dragged. Each detector has a Side.
 * It measures the pointer's offset from its own screen position, turns that into a new width and
 * height, and passes them to WindowFrameDllFunctions.MoveWindowSize. The running size lives in
 * currentWindowWidth/Height. It is seeded from Screen at drag start and reseeded whenever a step
 * would not stay above the limits from WindowFrameController. Pointer enter picks the resize
 * cursor for the side, and the press flag keeps that cursor during a held press.
 * IBorderStateSwitcher lets other code show or hide the detector.
 */
using UnityEngine;
using UnityEngine.EventSystems;


namespace Assets.Scripts.CL.UI
{
    public class BorderResizeDetector : MonoBehaviour, IDragHandler, IBeginDragHandler, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler, IPointerDownHandler, IBorderStateSwitcher
    {
        [SerializeField] private Side side;
        /// <summary>
        /// Set on press and cleared on release. While it is set, leaving the border does not
        /// restore the default cursor.
        /// </summary>
        private bool IsClicked;


        /// <summary>
        /// The size built up during a drag. The native window gets it only when it passes the
        /// limits.
        /// </summary>
        private int currentWindowWidth;
        private int currentWindowHeight;

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Seeds the running size from the real screen size, so the first OnDrag step starts
            // from the actual window.
            UpdateCurrentWindowSizeValues();
        }

        //Вычислять смещение курсора
        public void OnDrag(PointerEventData data)
        {
            // A maximized window is not resized.
            if (WindowFrameController.Instance.maximized)
            {
                return;
            }

            var limitationsX = WindowFrameController.Instance.widthLimit;
            var limitationsY = WindowFrameController.Instance.heightLimit;

            if (data.dragging)
            {

                // The offset is measured from the border's own screen point in Camera.main, not
                // from the previous drag event. Screen y grows upward, so positive y means the
                // pointer is above the border.
                Vector2 pointerOffset = data.position - RectTransformUtility.WorldToScreenPoint(Camera.main, transform.position);
                switch (side)
                {
                    case Side.Left:
                        // Left edge: dragging left gives a negative x offset, which widens the
                        // window. An offset of -20 on width 800 gives 820, and the same -20 is
                        // passed as the x move so the left edge follows the pointer.
                        var oldWidthValue = currentWindowWidth;

                        var newCursorXMovedValue = (int)pointerOffset.x;
                        currentWindowWidth -= newCursorXMovedValue;

                        // Width is capped at the monitor resolution, and the x move is recomputed
                        // from the width actually gained. With an old width of 1900 and a cap of
                        // 1920 the move becomes -20, whatever the raw offset was.
                        if (currentWindowWidth > Screen.currentResolution.width)
                        {
                            currentWindowWidth = Screen.currentResolution.width;
                            newCursorXMovedValue = oldWidthValue - currentWindowWidth;
                        }

                        // Only a width above the limit is applied. Otherwise the running size is
                        // reset from Screen, so the rejected step is dropped and does not build
                        // up.
                        if (currentWindowWidth > limitationsX)
                        {
                            WindowFrameDllFunctions.MoveWindowSize(newCursorXMovedValue, 0, currentWindowWidth,
                                currentWindowHeight);
                        }
                        else
                        {
                            UpdateCurrentWindowSizeValues();
                        }

                        break;
                    case Side.Right:
                        // Right edge: a positive x offset adds width, and the window position is
                        // not moved.
                        currentWindowWidth += (int)pointerOffset.x;

                        if (currentWindowWidth > Screen.currentResolution.width)
                        {
                            currentWindowWidth = Screen.currentResolution.width;
                        }

                        if (currentWindowWidth > limitationsX)
                        {
                            WindowFrameDllFunctions.MoveWindowSize(0, 0, currentWindowWidth, currentWindowHeight);
                        }
                        else
                        {
                            UpdateCurrentWindowSizeValues();
                        }

                        break;
                    case Side.Top:
                        // Top edge: a pointer above the border adds height, and the same y value
                        // goes in as the move so the top edge follows.
                        currentWindowHeight += (int)pointerOffset.y;

                        if (currentWindowHeight > limitationsY)
                        {
                            WindowFrameDllFunctions.MoveWindowSize(0, (int)pointerOffset.y, currentWindowWidth,
                                currentWindowHeight);
                        }
                        else
                        {
                            UpdateCurrentWindowSizeValues();
                        }

                        break;
                    case Side.Bottom:
                        // Bottom edge: a pointer below the border gives a negative y offset, so
                        // subtracting it adds height. Only the size changes.
                        currentWindowHeight -= (int)pointerOffset.y;

                        if (currentWindowHeight > limitationsY)
                        {
                            WindowFrameDllFunctions.MoveWindowSize(0, 0, currentWindowWidth, currentWindowHeight);
                        }
                        else
                        {
                            UpdateCurrentWindowSizeValues();
                        }

                        break;
                    case Side.LeftTop:
                        // Combines the left and top rules. Both dimensions must be above their
                        // limits, or the whole step is dropped and the size is reseeded.
                        var oldWidth = currentWindowWidth;
                        var leftCursorX = (int)pointerOffset.x;
                        currentWindowWidth -= leftCursorX;

                        var topCursorY = (int)pointerOffset.y;
                        currentWindowHeight += topCursorY;

                        if (currentWindowWidth > Screen.currentResolution.width)
                        {
                            currentWindowWidth = Screen.currentResolution.width;
                            leftCursorX = oldWidth - currentWindowWidth;
                        }

                        if (currentWindowHeight > limitationsY && currentWindowWidth > limitationsX)
                        {
                            WindowFrameDllFunctions.MoveWindowSize(leftCursorX, topCursorY, currentWindowWidth,
                                currentWindowHeight);
                        }
                        else
                        {
                            UpdateCurrentWindowSizeValues();
                        }

                        break;
                    case Side.LeftBottom:
                        // Moves only in x, because growing downward leaves the top edge where it
                        // is.
                        var oldWidth2 = currentWindowWidth;
                        var leftCursorX2 = (int)pointerOffset.x;
                        currentWindowWidth -= leftCursorX2;

                        var topCursorY2 = (int)pointerOffset.y;
                        currentWindowHeight -= topCursorY2;

                        if (currentWindowWidth > Screen.currentResolution.width)
                        {
                            currentWindowWidth = Screen.currentResolution.width;
                            leftCursorX2 = oldWidth2 - currentWindowWidth;
                        }

                        if (currentWindowHeight > limitationsY && currentWindowWidth > limitationsX)
                        {
                            WindowFrameDllFunctions.MoveWindowSize(leftCursorX2, 0, currentWindowWidth,
                                currentWindowHeight);
                        }
                        else
                        {
                            UpdateCurrentWindowSizeValues();
                        }

                        break;
                    case Side.RightTop:
                        // Moves only in y, because growing to the right leaves the left edge where
                        // it is.
                        var rightCursorX = (int)pointerOffset.x;
                        currentWindowWidth += rightCursorX;

                        var topCursorY3 = (int)pointerOffset.y;
                        currentWindowHeight += topCursorY3;

                        if (currentWindowWidth > Screen.currentResolution.width)
                        {
                            currentWindowWidth = Screen.currentResolution.width;
                        }

                        if (currentWindowHeight > limitationsY && currentWindowWidth > limitationsX)
                        {
                            WindowFrameDllFunctions.MoveWindowSize(0, topCursorY3, currentWindowWidth, currentWindowHeight);
                        }
                        else
                        {
                            UpdateCurrentWindowSizeValues();
                        }

                        break;
                    case Side.RightBottom:
                        // Grows right and down, so the window position stays as it is.
                        var rightCursorX2 = (int)pointerOffset.x;
                        currentWindowWidth += rightCursorX2;

                        var topCursorY4 = (int)pointerOffset.y;
                        currentWindowHeight -= topCursorY4;

                        if (currentWindowWidth > Screen.currentResolution.width)
                        {
                            currentWindowWidth = Screen.currentResolution.width;
                        }

                        if (currentWindowHeight > limitationsY && currentWindowWidth > limitationsX)
                        {
                            WindowFrameDllFunctions.MoveWindowSize(0, 0, currentWindowWidth, currentWindowHeight);
                        }
                        else
                        {
                            UpdateCurrentWindowSizeValues();
                        }

                        break;
                }
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            IsClicked = true;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The ascending diagonal is for the bottom-left and top-right corners, and the
            // descending diagonal is for top-left and bottom-right.
            switch (side)
            {
                case Side.Left:
                case Side.Right:
                    WindowFrameDllFunctions.SetHorizontalCursor();
                    break;
                case Side.Top:
                case Side.Bottom:
                    WindowFrameDllFunctions.SetVerticalCursor();
                    break;
                case Side.LeftBottom:
                case Side.RightTop:
                    WindowFrameDllFunctions.SetAscendingDiagonalCursor();
                    break;
                case Side.LeftTop:
                case Side.RightBottom:
                    WindowFrameDllFunctions.SetDescendingDiagonalCursor();
                    break;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // While pressed, the resize cursor stays on after the pointer leaves the border.
            if (!IsClicked)
            {
                WindowFrameDllFunctions.SetDefaultCursor();
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            IsClicked = false;

            // With nothing under the pointer at release, the default cursor is restored.
            if (eventData.hovered.Count == 0)
            {
                WindowFrameDllFunctions.SetDefaultCursor();

                return;
            }


            // A release over any object tagged Border keeps the current resize cursor.
            foreach (var hoveredObject in eventData.hovered)
            {
                if (hoveredObject.CompareTag("Border"))
                {
                    return;
                }
            }

            WindowFrameDllFunctions.SetDefaultCursor();
        }

        private void UpdateCurrentWindowSizeValues()
        {
            // Screen.width and Screen.height give the current window size in pixels.
            currentWindowWidth = Screen.width;
            currentWindowHeight = Screen.height;
        }

        void IBorderStateSwitcher.SetNewState(bool state)
        {
            // A hidden GameObject no longer receives pointer events, so resizing from this side
            // stops.
            gameObject.SetActive(state);
        }
    }
}
