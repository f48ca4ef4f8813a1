/*
 * Splits a holder's width between two side-by-side texts. The second-priority text takes the left
 * part from anchor 0, and the first-priority text takes the rest up to anchor 1. Both rects get
 * zero offsets, so each fills its anchor range exactly.
 */
using UnityEngine;
using TMPro;

namespace CL.UI.UIMechanics
{
    public static class PrioritizingEllipsis
    {
        public static void UpdateTextOffsets(RectTransform rectHolder,
            TMP_Text firstPriorityText,
            TMP_Text secondPriorityText,
            RectTransform firstPriorityTextRect,
            RectTransform secondPriorityTextRect,
            float minWidthForSecondPriorityText)
        {
            // The holder's sizeDelta.x serves as its width and as the divisor for every anchor, so
            // it must be non-zero.
            var rectHolderSizeX = rectHolder.sizeDelta.x;
            var firstPriorityTextPreferredWidth = firstPriorityText.preferredWidth;
            var secondPriorityTextPreferredWidth = secondPriorityText.preferredWidth;

            // Example: a holder of 300 with preferred widths of 200 (first) and 150 (second) gives
            // free space 150 and a shortfall of 50, leaving 100 for the second text, anchor 0.33.
            // With a minimum of 120, the second text keeps 0.4 and the first gets the remaining
            // 180.
            var freeSpace = rectHolderSizeX - secondPriorityTextPreferredWidth;

            secondPriorityTextRect.anchorMin = Vector2.zero;
            if (freeSpace >= firstPriorityTextPreferredWidth)
            {
                secondPriorityTextRect.anchorMax =
                    new Vector2(secondPriorityTextPreferredWidth / rectHolderSizeX, secondPriorityTextRect.anchorMax.y);
            }
            else
            {
                var lackOfSpaceForFirstPriorityText = firstPriorityTextPreferredWidth - freeSpace;
                var spaceForSecondPriorityText = secondPriorityTextPreferredWidth - lackOfSpaceForFirstPriorityText;
                if (spaceForSecondPriorityText >= minWidthForSecondPriorityText)
                    secondPriorityTextRect.anchorMax = new Vector2(spaceForSecondPriorityText / rectHolderSizeX,
                        secondPriorityTextRect.anchorMax.y);
                else
                    secondPriorityTextRect.anchorMax = new Vector2(minWidthForSecondPriorityText / rectHolderSizeX, 1f);
            }

            firstPriorityTextRect.anchorMin = new Vector2(secondPriorityTextRect.anchorMax.x, 0);
            firstPriorityTextRect.anchorMax = new Vector2(1, 1);

            firstPriorityTextRect.offsetMin = Vector2.zero;
            firstPriorityTextRect.offsetMax = Vector2.zero;

            secondPriorityTextRect.offsetMin = Vector2.zero;
            secondPriorityTextRect.offsetMax = Vector2.zero;
        }
    }
}
