/*
 * Wires every listed resizer to the same resized rect and to one limits source: the screen corners
 * of a second rect that bounds resizing. Init must run before any drag.
 */
using UnityEngine;

namespace CL.UI.Resizers
{
    public class ResizersHolder : MonoBehaviour
    {
        [SerializeField] private RectResizer[] resizers;
        [SerializeField] private RectTransform resizingRect;
        
        private RectTransform allowedResizingRect;

        public void Init(RectTransform allowedResizingRect, System.Func<Vector2> getMinimalSize, System.Action afterOnEndDrag)
        {
            this.allowedResizingRect = allowedResizingRect;

            foreach (var resizer in resizers)
            {
                resizer.Init(resizingRect, FindAllowedResizingRectLimitsOnScreen, getMinimalSize, afterOnEndDrag);
            }
        }
        
        public void Init(RectTransform allowedResizingRect, System.Func<Vector2> getMinimalSize)
        {
            this.allowedResizingRect = allowedResizingRect;

            foreach (var resizer in resizers)
            {
                resizer.Init(resizingRect, FindAllowedResizingRectLimitsOnScreen, getMinimalSize);
            }
        }

        /// <summary>
        /// GetWorldCorners puts bottom-left at index 0 and top-right at index 2. Top-right x and y
        /// become the maxima and bottom-left x and y the minima, in the tuple order the resizers
        /// expect. This is evaluated at each drag start.
        /// </summary>
        private (float maximumHorizontalLimit, float maximumVerticalLimit, float minHorizontalLimit,
            float minVerticalLimit) FindAllowedResizingRectLimitsOnScreen()
        {
            var limits = new Vector3[4];
            allowedResizingRect.GetWorldCorners(limits);
            limits[0] = Camera.main.WorldToScreenPoint(limits[0]);
            limits[2] = Camera.main.WorldToScreenPoint(limits[2]);

            return (limits[2].x, limits[2].y, limits[0].x, limits[0].y);
        }
    }
}
