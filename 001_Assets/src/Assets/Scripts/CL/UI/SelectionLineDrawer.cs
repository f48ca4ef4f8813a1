/*
 * Draws a rectangular selection outline and a backlight over the cells marked by three corner
 * RectTransforms. It reads world corners for the line positions and derives the width and height
 * from local positions and the parent rows, then sizes four lines and the backlight to match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Assets.Scripts.CL.UI
{
    public class SelectionLineDrawer : MonoBehaviour
    {
        /// <summary>
        /// Even indices are horizontal lines and odd ones vertical; SetPositions writes four
        /// entries, so the list needs at least four.
        /// </summary>
        [SerializeField] private List<RectTransform> lines;
        [SerializeField] private RectTransform backlightRect;
        private const float WIDTH_OF_LINE = 3f;
        private const int INDEX_OF_LEFT_TOP_POSITION = 0;

        public void SetSelectionBorders(RectTransform leftTop, RectTransform rightTop, RectTransform rightBottom)
        {
            // The lines and the backlight are activated first, and then every geometry value is
            // overwritten.
            ChangeStateOfSelectionBorders(true);

            Vector2[] positions = CalculateCornerPosition(leftTop, rightTop, rightBottom);
            (float width, float height) = CalculateLengthOfLines(leftTop, rightTop, rightBottom);

            SetPositionsAndLengthsOfLines(width, height, positions);
            SetBacklightLengthAndPosition(width, height, positions);
        }

        public void ChangeStateOfSelectionBorders(bool state)
        {
            foreach (RectTransform line in lines)
            {
                line.gameObject.SetActive(state);
            }

            backlightRect.gameObject.SetActive(state);
        }

        /// <summary>
        /// Unity's GetWorldCorners fills the array as bottom-left, top-left, top-right,
        /// bottom-right, so indices 1, 2 and 3 pick the top-left, top-right and bottom-right
        /// corners. The result holds the top edge start, the top-right corner, the bottom-left
        /// corner and the top-left corner again, one entry for each line index.
        /// </summary>
        private Vector2[] CalculateCornerPosition(RectTransform leftTop, RectTransform rightTop, RectTransform rightBottom)
        {
            Vector3[] rectTransformCorners = new Vector3[4];

            leftTop.GetWorldCorners(rectTransformCorners);
            Vector2 leftTopPos = rectTransformCorners[1];

            rightTop.GetWorldCorners(rectTransformCorners);
            Vector2 rightTopPos = rectTransformCorners[2];

            rightBottom.GetWorldCorners(rectTransformCorners);
            Vector2 rightBottomPos = rectTransformCorners[3];

            return new[]
            {
                new Vector2(leftTopPos.x, leftTopPos.y),
                new Vector2(rightTopPos.x, leftTopPos.y),
                new Vector2(leftTopPos.x, rightBottomPos.y),
                new Vector2(leftTopPos.x, leftTopPos.y)
            };
        }

        private (float width, float height) CalculateLengthOfLines(RectTransform leftTop, RectTransform rightTop,
            RectTransform rightBottom)
        {
            float width = CalculateWidthForLines(leftTop, rightTop);
            float height = CalculateHeightForLines(rightTop, rightBottom);
            
            return (width, height);
        }

        private void SetPositionsAndLengthsOfLines(float width, float height, Vector2[] positions)
        {
            SetPositions(positions);
            SetLengths(width, height);
        }

        private void SetBacklightLengthAndPosition(float width, float height, Vector2[] positions)
        {
            backlightRect.position = positions[0];
            backlightRect.sizeDelta = new Vector2(width, height);
        }

        /// <summary>
        /// For example, leftTop at x 10 and rightTop at x 90 with a width of 20 gives 90 + 20 - 10
        /// = 100. A zero result falls back to leftTop's rect xMax.
        /// </summary>
        private float CalculateWidthForLines(RectTransform leftTop, RectTransform rightTop)
        {
            float width = rightTop.localPosition.x + rightTop.rect.width - leftTop.localPosition.x;
            if (width == 0)
            {
                width = leftTop.rect.xMax;
            }

            return width;
        }

        /// <summary>
        /// Height spans from the top of the row holding rightTop to the bottom of the row holding
        /// rightBottom. For example, a label row at y -200 with height 40 and a time row at y 0
        /// gives 240. The yMin fallback can be negative, so the result is returned as an absolute
        /// value.
        /// </summary>
        private float CalculateHeightForLines(RectTransform rightTop, RectTransform rightBottom)
        {
            RectTransform labelRow = rightBottom.parent.GetComponent<RectTransform>();
            RectTransform timeRow = rightTop.parent.GetComponent<RectTransform>();

            float height = Math.Abs(labelRow.localPosition.y) + labelRow.rect.height + timeRow.localPosition.y;
            if (height == 0)
            {
                height = rightTop.rect.yMin;
            }

            return Math.Abs(height);
        }

        private void SetPositions(Vector2[] positions)
        {
            for (int i = 0; i < positions.Length; i++)
            {
                switch (i % 2)
                {
                    case 0:
                        lines[i].position = positions[i];
                        // Horizontal lines are pulled left by one line width, and SetLengths makes
                        // them two line widths longer, so they cover the corners where they meet
                        // the vertical lines.
                        lines[i].localPosition -= new Vector3(WIDTH_OF_LINE, 0);
                        break;
                    case 1:
                        lines[i].position = positions[i];
                        break;
                }
            }
        }

        private void SetLengths(float width, float height)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                switch (i % 2)
                {
                    case 0:
                        lines[i].sizeDelta = new Vector2(width + WIDTH_OF_LINE * 2f, WIDTH_OF_LINE);
                        break;
                    case 1:
                        lines[i].sizeDelta = new Vector2(WIDTH_OF_LINE, height);
                        break;
                }
            }
        }
    }
}
