/*
 * Snapshot of a RectTransform's layout: Save copies the anchors, anchored position, size delta,
 * pivot, local rotation, scale and position into a value, and ApplyTo writes them back onto any
 * RectTransform. As a struct, each saved snapshot is an independent copy.
 */
using UnityEngine;

namespace Assets.Scripts.CL
{
    public struct RectTransformData
    {
        private Vector2 anchorMin;
        private Vector2 anchorMax;
        private Vector2 anchoredPosition;
        private Vector2 sizeDelta;
        private Vector2 pivot;

        private Quaternion localRotation;
        private Vector3 localScale;
        private Vector3 localPosition;

        public static RectTransformData Save(RectTransform rectTransform)
        {
            return new RectTransformData()
            {
                anchorMin = rectTransform.anchorMin,
                anchorMax = rectTransform.anchorMax,
                anchoredPosition = rectTransform.anchoredPosition,
                sizeDelta = rectTransform.sizeDelta,
                pivot = rectTransform.pivot,

                localRotation = rectTransform.localRotation,
                localScale = rectTransform.localScale,
                localPosition = rectTransform.localPosition
            };
        }

        public void ApplyTo(RectTransform rectTransform)
        {
            rectTransform.anchorMin = anchorMin;
            rectTransform.anchorMax = anchorMax;
            rectTransform.anchoredPosition = anchoredPosition;
            rectTransform.sizeDelta = sizeDelta;
            rectTransform.pivot = pivot;

            rectTransform.localRotation = localRotation;
            rectTransform.localScale = localScale;
            // Local position is written last, after the anchors, pivot and size, so the saved
            // position, including its z, is what ends up on the transform.
            rectTransform.localPosition = localPosition;
        }
    }
}
