/*
 * Turns pointer positions over a graph area into 0-to-1 ratios and places value and time display
 * rectangles from those ratios. A nested state object, chosen by SetActions, handles clicks,
 * per-frame updates and pointer moves. The value variant slides a display horizontally to a
 * snapped X; the time variant moves a display vertically and its content holder horizontally.
 * UpdateRectInfo caches the area's screen bounds and the canvas scale compensator, and it must
 * run, as OnPointerEnter does, before the ratio and offset methods give correct results. Tools
 * also call the public Set...Offsets methods to place their own fixed displays.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Assets.Scripts.CL
{
    public class GraphToolZone : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IPointerMoveHandler
    {
        [SerializeField]
        private RectTransform rect;
        [SerializeField]
        private RectTransform defaultValueDisplay;
        [SerializeField]
        private RectTransform defaultTimeDisplay;
        [SerializeField]
        private RectTransform defaultValueDisplayContentHolder;
        [SerializeField]
        private RectTransform defaultTimeDisplayContentHolder;
        [SerializeField]
        private GraphMouseWheelScroller wheelScroller;

        /// <summary>
        /// Static, so every instance shares it; UpdateRectInfo sets it to one over the canvas scale
        /// ratio. Screen-pixel distances are multiplied by it to get canvas units: a scale ratio of
        /// 2 gives 0.5, so 300 screen pixels become 150 canvas units.
        /// </summary>
        private static float resolutionCompensator = 1f;

        private RectTransform currentDisplay;
        private RectTransform currentDisplayContentHolder;
        /// <summary>
        /// Static, so each instance's Awake overwrites it; used to centre value displays on a
        /// point.
        /// </summary>
        private static float halfDisplayWidth;
        /// <summary>
        /// Screen-pixel width and height of the area, refreshed by UpdateRectInfo; the offset
        /// methods scale them by resolutionCompensator.
        /// </summary>
        private float cachedRectXLength;
        private float cachedRectYHeight;
        private bool pointerInsideArea = false;
        private ToolZoneState state;

        private bool toolsEnabled;

        /// <summary>
        /// Copied from the default value display so that placed value displays keep its vertical
        /// extent.
        /// </summary>
        private float maxValueDisplayOffsetY;

        const float VALUE_DISPLAY_OFFSET = 5f;
        const float TIME_DISPLAY_OFFSET = 5f;

        /// <summary>
        /// Computes ratios and forwards them to the update and click callbacks. Awake installs an
        /// instance with null callbacks, but Update and OnPointerClick check toolsEnabled first, so
        /// the callbacks run only after SetActions has replaced it.
        /// </summary>
        private class ToolZoneState
        {
            /// <summary>
            /// Screen-space bottom-left of the area, written by UpdateRectInfo only while tools are
            /// enabled; a new state holds zero until the next refresh.
            /// </summary>
            public float CachedRectMinX;
            public float CachedRectMinY;

            protected RectTransform toolZoneRect;
            protected RectTransform currentDisplayRect;
            protected RectTransform currentDisplayContentHolderRect;

            System.Action<float, float> updateAction;
            System.Action<float, float> clickAction;

            protected GraphToolZone toolZone;

            /// <summary>
            /// Side results of the last GetXRatio or OnClampedToPoint call, read by ValueToolZone
            /// to place its display; both are -1 until first set.
            /// </summary>
            protected int precalculatedPointIndex = -1;
            protected float precalculatedDiscretizedRatio = -1;

            public ToolZoneState(RectTransform toolZoneRect)
            {
                this.toolZoneRect = toolZoneRect;
            }

            protected ToolZoneState(RectTransform toolZoneRect, RectTransform currentDisplayRect, RectTransform currentDisplayContentHolderRect, System.Action<float, float> updateAction, System.Action<float, float> clickAction, GraphToolZone toolZone): this(toolZoneRect)
            {
                this.currentDisplayRect = currentDisplayRect;
                this.currentDisplayContentHolderRect = currentDisplayContentHolderRect;
                this.updateAction = updateAction;
                this.clickAction = clickAction;
                this.toolZone = toolZone;
            }

            /// <summary>
            /// Recomputes the bottom edge from the world corners on every call instead of using
            /// CachedRectMinY. The result is capped at 1 but not floored, so a pointer below the
            /// area gives a negative ratio. Example: compensator 0.5, pointer 200 px above the
            /// bottom and height 200 give 100/200 = 0.5.
            /// </summary>
            public float GetYRatio(Vector2 mousePosition)
            {
                Vector2 rectMinPoint = GetMinPoint();
                return Mathf.Min(((mousePosition.y - rectMinPoint.y) * resolutionCompensator) / toolZoneRect.rect.height, 1f);
            }

            /// <summary>
            /// Snaps the horizontal position to one of 501 points, indices 0 to 500. Example: a raw
            /// ratio of 0.3437 gives round(171.85) = 172 and returns 0.344.
            /// </summary>
            public float GetXRatio(Vector2 mousePosition)
            {
                float ratioEstimation = ((mousePosition.x - CachedRectMinX) * resolutionCompensator) / toolZoneRect.rect.width;

                precalculatedPointIndex = Mathf.RoundToInt(ratioEstimation * 500);

                // A pointer outside the area clamps to an end point instead of being rejected, so
                // the result stays within 0..1.
                if(precalculatedPointIndex < 0 || precalculatedPointIndex > 500)
                {
                    precalculatedPointIndex = Mathf.Clamp(precalculatedPointIndex, 0, 500);
                }

                precalculatedDiscretizedRatio = ((float)precalculatedPointIndex / 500);

                return precalculatedDiscretizedRatio;
            }

            public virtual void OnPointerMove(PointerEventData eventData)
            {
            }

            /// <summary>
            /// Lets a caller set the snapped ratio from a point index on the same 0..500 scale; for
            /// example, index 250 gives 0.5.
            /// </summary>
            public virtual void OnClampedToPoint(int pointIndex)
            {
                precalculatedDiscretizedRatio = ((float)pointIndex / 500);
            }

            /// <summary>
            /// The snapped X ratio and the capped Y ratio go to the createDisplayAction passed to
            /// SetActions.
            /// </summary>
            public void OnClick(Vector2 mousePosition)
            {
                clickAction.Invoke(GetXRatio(mousePosition), GetYRatio(mousePosition));
            }

            /// <summary>
            /// GraphToolZone.Update calls this every frame while the pointer is inside, so the
            /// update callback gets ratios even when the pointer is not moving.
            /// </summary>
            public void Update(Vector2 mousePosition)
            {
                updateAction.Invoke(GetXRatio(mousePosition), GetYRatio(mousePosition));
            }

            private Vector2 GetMinPoint()
            {
                Vector3[] corners = new Vector3[4];
                toolZoneRect.GetWorldCorners(corners);
                return Camera.main.WorldToScreenPoint(corners[0]);
            }
        }

        /// <summary>
        /// Used when SetActions gets xAxis true; the display follows X only, snapped to the
        /// 501-point grid.
        /// </summary>
        private class ValueToolZone : ToolZoneState
        {
            public ValueToolZone(RectTransform toolZoneRect, RectTransform currentDisplayRect, RectTransform currentDisplayContentHolderRect, System.Action<float, float> updateAction, System.Action<float, float> clickAction, GraphToolZone toolZone) : base(toolZoneRect, currentDisplayRect, currentDisplayContentHolderRect, updateAction, clickAction, toolZone)
            {
            }

            public override void OnPointerMove(PointerEventData eventData)
            {
                base.OnPointerMove(eventData);

                var x = GetXRatio(eventData.position);

                // Turns the snapped ratio back into a screen X. Subtracting CachedRectMinX and
                // applying the compensator then leaves width times x in canvas units. Example:
                // width 1000, x 0.344 and halfDisplayWidth 20 give left and right offsets of 324
                // and 364, with the vertical offsets kept.
                float valueDisplayCenterX = CachedRectMinX + toolZoneRect.rect.width * x / resolutionCompensator;

                currentDisplayRect.offsetMin = new Vector2((valueDisplayCenterX - CachedRectMinX) * resolutionCompensator - halfDisplayWidth, currentDisplayRect.offsetMin.y);
                currentDisplayRect.offsetMax = new Vector2((valueDisplayCenterX - CachedRectMinX) * resolutionCompensator + halfDisplayWidth, currentDisplayRect.offsetMax.y);
            }

            public override void OnClampedToPoint(int pointIndex)
            {
                base.OnClampedToPoint(pointIndex);

                // As in OnPointerMove, the snapped ratio is turned back into a screen X and the
                // compensator is applied once when converting to canvas units.
                float valueDisplayCenterX = CachedRectMinX + toolZoneRect.rect.width * precalculatedDiscretizedRatio / resolutionCompensator;

                currentDisplayRect.offsetMin = new Vector2((valueDisplayCenterX - CachedRectMinX) * resolutionCompensator - halfDisplayWidth, currentDisplayRect.offsetMin.y);
                currentDisplayRect.offsetMax = new Vector2((valueDisplayCenterX - CachedRectMinX) * resolutionCompensator + halfDisplayWidth, currentDisplayRect.offsetMax.y);
            }
        }

        /// <summary>
        /// Used when xAxis is false; the display follows the pointer's height while its content
        /// holder is placed horizontally beside the pointer.
        /// </summary>
        private class TimeToolZone : ToolZoneState
        {
            public TimeToolZone(RectTransform toolZoneRect, RectTransform currentDisplayRect, RectTransform currentDisplayContentHolderRect, System.Action<float, float> updateAction, System.Action<float, float> clickAction, GraphToolZone toolZone) : base(toolZoneRect, currentDisplayRect, currentDisplayContentHolderRect, updateAction, clickAction, toolZone)
            {
            }

            public override void OnPointerMove(PointerEventData eventData)
            {       
                base.OnPointerMove(eventData);

                var y = GetYRatio(eventData.position);
                var x = GetXRatio(eventData.position);

                toolZone.SetTimeDisplayOffsets(currentDisplayRect, y);
                toolZone.SetTimeDisplayContentHolderOffsetsWhileShowing(currentDisplayContentHolderRect, x);

            }
        }

        /// <summary>
        /// Installs a state without callbacks, so OnClampedToPoint and the ratio getters work
        /// before SetActions.
        /// </summary>
        private void Awake()
        {
            halfDisplayWidth = defaultValueDisplay.sizeDelta.x * 0.5f;
            state = new ToolZoneState(rect);
        }        

        public RectTransform GetRectTransform()
        {
            return rect;
        }

        /// <summary>
        /// Enables the tools and picks the display pair and state variant by axis. The new state's
        /// cached minimum is zero until UpdateRectInfo runs again.
        /// </summary>
        public void SetActions(System.Action<float, float> updateValuesAction, System.Action<float, float> createDisplayAction, bool xAxis)
        {
            toolsEnabled = true;

            if (xAxis)
            {
                currentDisplay = defaultValueDisplay;
                currentDisplayContentHolder = defaultValueDisplayContentHolder;

                state = new ValueToolZone(rect, currentDisplay, currentDisplayContentHolder, updateValuesAction, createDisplayAction, this);
            }
            else
            {
                currentDisplay = defaultTimeDisplay;
                currentDisplayContentHolder = defaultTimeDisplayContentHolder;

                state = new TimeToolZone(rect, currentDisplay, currentDisplayContentHolder, updateValuesAction, createDisplayAction, this);
            }
        }

        /// <summary>
        /// Only clears the flag; in this class only SetActions sets it again.
        /// </summary>
        public void DisableTools()
        {
            toolsEnabled = false;
        }

        private void Update()
        {
            if (toolsEnabled && pointerInsideArea)
            {                
                state.Update(Mouse.current.position.value);
            }
        }

        /// <summary>
        /// OnPointerExit turns the wheel scroller off, and in this class only a click inside the
        /// area turns it back on.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (wheelScroller.enabled == false)
            {
                wheelScroller.enabled = true;
            }

            if (toolsEnabled)
            {
                state.OnClick(eventData.position);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            pointerInsideArea = true;
            UpdateRectInfo();

            if (toolsEnabled)
            {
                currentDisplay.gameObject.SetActive(true);
            }
        }    
        
        /// <summary>
        /// Uses corners 0 and 2 (bottom-left and top-right) in screen space via Camera.main. The
        /// state's minimum is stored only while tools are enabled; the cached size, compensator and
        /// top offset are refreshed in every case.
        /// </summary>
        public void UpdateRectInfo()
        {
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);

            Vector3 minPoint = Camera.main.WorldToScreenPoint(corners[0]);
            Vector3 maxPoint = Camera.main.WorldToScreenPoint(corners[2]);

            if (toolsEnabled)
            {
                state.CachedRectMinX = minPoint.x;
                state.CachedRectMinY = minPoint.y;
            }

            cachedRectXLength = maxPoint.x - minPoint.x;
            cachedRectYHeight = maxPoint.y - minPoint.y;

            resolutionCompensator = 1f / CanvasCL.Instance.CurrentScaleRatio;

            maxValueDisplayOffsetY = defaultValueDisplay.offsetMax.y;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            pointerInsideArea = false;            

            if (toolsEnabled)
            {
                currentDisplay.gameObject.SetActive(false);
            }

            if (wheelScroller.enabled == true)
            {
                wheelScroller.enabled = false;
            }
        }

        public void OnPointerMove(PointerEventData eventData)
        {
            if (toolsEnabled)
            {
                state.OnPointerMove(eventData);
            }
        }

        public void OnClampedToPoint(int index)
        {
            state.OnClampedToPoint(index);
        }

        /// <summary>
        /// Centres the display on xRatio across the area's width and stretches it from 0 up to the
        /// default display's top offset. Example: 800 px wide, compensator 1, xRatio 0.5 and half
        /// width 20 give x offsets of 380 and 420.
        /// </summary>
        public void SetValueDisplayOffsets(RectTransform display, float xRatio)
        {        
            float valueDisplayCenterX = cachedRectXLength * xRatio;
            
            display.offsetMin = new Vector2(valueDisplayCenterX * resolutionCompensator - halfDisplayWidth, 0);
            display.offsetMax = new Vector2(valueDisplayCenterX * resolutionCompensator + halfDisplayWidth, maxValueDisplayOffsetY);
        }

        /// <summary>
        /// Works in distance from the top, height times (1 - yRatio). If the holder plus the 5-unit
        /// gap fits between the point and the top, the holder moves up by that amount; otherwise it
        /// moves 5 down. Example: height 400 and yRatio 0.25 give 300; a 50-high holder fits, so
        /// the result is 245 and the anchored y is -245 times the compensator.
        /// </summary>
        public void SetValueDisplayContentHolderOffsetsOnShowing(RectTransform display, float yRatio)
        {
            float contentHolderHeight = display.rect.height;

            float valueDisplayContentCenterY = (cachedRectYHeight) - (cachedRectYHeight * yRatio);

            if(valueDisplayContentCenterY - contentHolderHeight - VALUE_DISPLAY_OFFSET >= 0)
            {
                valueDisplayContentCenterY -= (contentHolderHeight + VALUE_DISPLAY_OFFSET);
            }
            else
            {
                valueDisplayContentCenterY += VALUE_DISPLAY_OFFSET;
            }
            
            display.anchoredPosition = new Vector2(display.anchoredPosition.x, -valueDisplayContentCenterY * resolutionCompensator);
        }

        /// <summary>
        /// Clamps yRatio to 0..1 and, instead of switching sides, caps the distance so the holder's
        /// bottom stays inside the area. Example: height 400, yRatio 0 and holder 50 give 400,
        /// which is capped to 350.
        /// </summary>
        public void SetValueDisplayContentHolderOffsetsWhileDragging(RectTransform display, float yRatio)
        {
            if(yRatio < 0)
            {
                yRatio = 0;
            }

            if(yRatio > 1)
            {
                yRatio = 1;
            }

            float contentHolderHeight = display.rect.height;

            float valueDisplayContentCenterY = (cachedRectYHeight) - (cachedRectYHeight * yRatio);

            if(valueDisplayContentCenterY + contentHolderHeight > cachedRectYHeight)
            {
                valueDisplayContentCenterY = cachedRectYHeight - contentHolderHeight;
            }

            display.anchoredPosition = new Vector2(display.anchoredPosition.x, -valueDisplayContentCenterY * resolutionCompensator);
        }

        /// <summary>
        /// Centres horizontally like SetValueDisplayOffsets, but with the caller's half width and
        /// the panel's own vertical offsets kept.
        /// </summary>
        public void SetInfoPanelOffsets(RectTransform rectTransform, float xRatio, float halfWidth)
        {
            float valueDisplayCenterX = cachedRectXLength * xRatio;

            rectTransform.offsetMin = new Vector2(valueDisplayCenterX * resolutionCompensator - halfWidth, rectTransform.offsetMin.y);
            rectTransform.offsetMax = new Vector2(valueDisplayCenterX * resolutionCompensator + halfWidth, rectTransform.offsetMax.y);
        }

        /// <summary>
        /// Left and right offsets become the xMin and xMax fractions of the area's width in canvas
        /// units; the vertical offsets become zero.
        /// </summary>
        public void SetTimeAreaOffsets(RectTransform area, float xMin, float xMax)
        {
            area.offsetMin = new Vector2(cachedRectXLength * xMin * resolutionCompensator, 0f);
            area.offsetMax = new Vector2(cachedRectXLength * xMax * resolutionCompensator, 0f);
        }

        /// <summary>
        /// Sets the lower and upper offsets to the same value, height times yRatio, and keeps the
        /// horizontal offsets.
        /// </summary>
        public void SetTimeDisplayOffsets(RectTransform display, float yRatio)
        {
            float y = cachedRectYHeight * yRatio;
            display.offsetMin = new Vector2(display.offsetMin.x, y * resolutionCompensator);
            display.offsetMax = new Vector2(display.offsetMax.x, y * resolutionCompensator);
        }

        /// <summary>
        /// Works like SetValueDisplayContentHolderOffsetsOnShowing but on X, measured from the
        /// right edge as width times (1 - xRatio). If the holder and the 5-unit gap fit, it moves
        /// right by that amount; otherwise it moves 5 left. Example: width 1000, xRatio 0.2 and
        /// holder 100 give 800, then 695.
        /// </summary>
        public void SetTimeDisplayContentHolderOffsetsWhileShowing(RectTransform display, float xRatio)
        {
            float contentHolderWidth = display.rect.width;

            float timeDisplayContentX = (cachedRectXLength) - (cachedRectXLength * xRatio);

            if (timeDisplayContentX - contentHolderWidth - TIME_DISPLAY_OFFSET >= 0)
            {
                timeDisplayContentX -= (contentHolderWidth + TIME_DISPLAY_OFFSET);
            }
            else
            {
                timeDisplayContentX += TIME_DISPLAY_OFFSET;
            }

            display.anchoredPosition = new Vector2(-timeDisplayContentX * resolutionCompensator, display.anchoredPosition.y);
        }

        /// <summary>
        /// Clamps xRatio to 0..1 and subtracts the drag offset's magnitude; the sign of widthOffset
        /// is ignored.
        /// </summary>
        public void SetTimeDisplayContentHolderOffsetsWhileDragging(RectTransform display, float xRatio, float widthOffset)
        {
            if(xRatio < 0)
            {
                xRatio = 0;
            }

            if(xRatio > 1)
            {
                xRatio = 1;
            }

            float timeDisplayContentX = (cachedRectXLength) - (cachedRectXLength * xRatio) - Math.Abs(widthOffset);

            display.anchoredPosition = new Vector2(-timeDisplayContentX * resolutionCompensator, display.anchoredPosition.y);
        }

        /// <summary>
        /// Uses anchors instead of the cached pixel sizes, so the area spans the full width between
        /// yMin and yMax and follows resizes without UpdateRectInfo.
        /// </summary>
        public void SetValueAreaOffsets(RectTransform area, float yMin, float yMax)
        {
            area.anchorMin = new Vector2(0, yMin);
            area.anchorMax = new Vector2(1, yMax);

            area.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// Also stores the snapped index and ratio in the state.
        /// </summary>
        public float GetXRatio(Vector2 mousePosition)
        {
            return state.GetXRatio(mousePosition);
        }

        public float GetYRatio(Vector2 mousePosition)
        {
            return state.GetYRatio(mousePosition);
        }
    }
}
