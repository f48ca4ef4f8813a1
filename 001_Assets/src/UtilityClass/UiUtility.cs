/*
 * Turns a RectTransform's pixel offsets into anchor positions, so its edges sit exactly on its
 * anchors and it scales with its parent.
 */
using UnityEngine;

namespace UtilityClass
{
    public class UiUtility
    {
        public static void AnchorsToCorners(RectTransform rectTransform, 
            RectTransform parentRectTransform)
        {
            RectTransform t = rectTransform;        
            // Offsets become fractions of the parent size, for example parent width 200,
            // anchorMin.x 0.1 and offsetMin.x 20 give 0.1+20/200=0.2.
            Vector2 newAnchorsMin = new Vector2(t.anchorMin.x + t.offsetMin.x / parentRectTransform.rect.width,
                t.anchorMin.y + t.offsetMin.y / parentRectTransform.rect.height);
            Vector2 newAnchorsMax = new Vector2(t.anchorMax.x + t.offsetMax.x / parentRectTransform.rect.width,
                t.anchorMax.y + t.offsetMax.y / parentRectTransform.rect.height);
             
            t.anchorMin = newAnchorsMin;
            t.anchorMax = newAnchorsMax;
            // Zeroed once the anchors have absorbed them, so the rect keeps its current placement.
            t.offsetMin = new Vector2(0f, 0f);
            t.offsetMax = new Vector2(0f, 0f);
        }
    }
}
