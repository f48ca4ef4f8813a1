/*
 * Runs the registered action when the left mouse button is pressed outside every rectangle the
 * current window supplies. Its owner switches it on and off through SetState, and Update runs only
 * while the object is active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CL.UI.UIMechanics
{
    public class ClickOutOfWindowChecker : MonoBehaviour
    {
        private Action onClickOutOfWindowAction = () => { };
        /// <summary>
        /// Unset at first and called on every left press in Update, so it must be set before the
        /// object is active. ResetGetWindowParticipantsFunc swaps in an empty list, which makes
        /// every click count as outside.
        /// </summary>
        private Func<List<RectLimits>> getPopupWindowCornersPointsFunc;

        public void InitClickAction(Action onClickOutOfWindowAction)
        {
            this.onClickOutOfWindowAction = onClickOutOfWindowAction;
        }

        public void SetGetWindowParticipantsFunc(Func<List<RectLimits>> getPopupWindowCornersPointsFunc)
        {
            this.getPopupWindowCornersPointsFunc = getPopupWindowCornersPointsFunc;
        }

        public void ResetGetWindowParticipantsFunc()
        {
            getPopupWindowCornersPointsFunc = () => new List<RectLimits>();
        }

        private void Update()
        {
            if (Input.GetMouseButtonDown(0) &&
                !IsHoveringWindow
                    (new PointerEventData(EventSystem.current)
                    {
                        position = Input.mousePosition
                    }
                    , getPopupWindowCornersPointsFunc()))
            {
                onClickOutOfWindowAction();
            }
        }

        public static bool IsHoveringWindow(PointerEventData eventData, List<RectLimits> rectLimits)

        {
            // The screen position becomes world space, so the rectangles must be world corners.
            // Corner 0 gives the lower x and y bounds, corner 1 the upper y and corner 3 the upper
            // x, all strict. Example: with corner 0 at (0,0), corner 1 y at 10 and corner 3 x at
            // 20, the point (5,5) hovers and (20,5) does not. An empty list returns false.
            var mousePosition = Camera.main.ScreenToWorldPoint(eventData.position);

            bool isHovered = false;
            foreach (var limits in rectLimits)
            {
                var corners = limits.limits;
                isHovered = corners[0].x < mousePosition.x && corners[0].y < mousePosition.y &&
                            corners[1].y > mousePosition.y && corners[3].x > mousePosition.x;
                if (isHovered)
                {
                    break;
                }
            }

            return isHovered;
        }

        public void SetState(bool state)
        {
            gameObject.SetActive(state);
        }

        public bool GetState()
        {
            return gameObject.activeSelf;
        }
    }
}
