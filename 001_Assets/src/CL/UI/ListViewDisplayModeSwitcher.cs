/*
 * Sizes a list's scroll view for at most two visible rows. With two or fewer rows, the viewport
 * layout group is enabled and scrolling is off. With more rows, the height is capped at two rows
 * and the ScrollRect is enabled.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace CL.UI
{
    public class ListViewDisplayModeSwitcher : MonoBehaviour
    {
        [SerializeField] private VerticalLayoutGroup viewPortLayoutGroup = default;
        [SerializeField] private VerticalLayoutGroup currentLayoutGroup = default;
        [SerializeField] private VerticalLayoutGroup scrollViewLayoutGroup = default;
        [SerializeField] private RectTransform scrollViewRect = default;
        [SerializeField] private ScrollRect scrollRect = default;

        private const int AMOUNT_OF_ROWS_LIMIT = 2;


        public void UpdateDisplayMode(float elementHeight, int amountOfRows)
        {
            bool isViewportMode = amountOfRows <= AMOUNT_OF_ROWS_LIMIT;

            float totalHeight = CalculateTotalHeight(elementHeight, isViewportMode ? amountOfRows : AMOUNT_OF_ROWS_LIMIT);

            viewPortLayoutGroup.enabled = isViewportMode;
            scrollRect.enabled = !isViewportMode;

            scrollViewRect.sizeDelta = new Vector2(scrollViewRect.rect.size.x, totalHeight);
        }

        private float CalculateTotalHeight(float elementHeight, int amountOfRows)
        {
            // For example, height 50 with 3 rows capped to 2, spacing 10, top padding 5 and scroll
            // bottom padding 4 gives 100 + 10 + 5 − 4 = 111. Spacing is added once, whatever the
            // row count.
            return elementHeight * amountOfRows + currentLayoutGroup.spacing + currentLayoutGroup.padding.top + (-scrollViewLayoutGroup.padding.bottom);
        }
    }
}
