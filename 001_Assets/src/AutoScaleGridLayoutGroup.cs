/*
 * On Awake, adapts a GridLayoutGroup to the current screen against a designed 1920×1080. Small
 * screens are skipped, spacing and padding are scaled down by per-axis ratios, and a constraint
 * row or column may be added. The cell size is then recomputed from this rect's height while
 * keeping the original cell aspect ratio.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoScaleGridLayoutGroup : MonoBehaviour
{
    [SerializeField] private int designedWidthForSize = 1920;
    [SerializeField] private int designedHeightForSize = 1080;

    private const int blockedResizeWidth = 1024;
    private const int blockedResizeHeight = 768;

    private float deltaWidth => Mathf.Abs(designedWidthForSize - Screen.width);
    private float deltaHeight => Mathf.Abs(designedHeightForSize - Screen.height);

    private float reduceScaleFactor => deltaWidth > deltaHeight ? reduceScaleFactorWidth : reduceScaleFactorHeight;
    private float increaseScaleFactor => deltaWidth > deltaHeight ? increaseScaleFactorWidth : increaseScaleFactorHeight;

    /// <summary>
    /// This is always at most 1, the smaller side over the larger: 1280 wide against 1920 gives
    /// 0.667 and 2560 gives 0.75, so spacing and padding can only shrink.
    /// </summary>
    private float reduceScaleFactorWidth => Screen.width >= designedWidthForSize ? (float)designedWidthForSize / Screen.width : (float)Screen.width / designedWidthForSize;
    private float reduceScaleFactorHeight => Screen.height >= designedHeightForSize ? (float)designedHeightForSize / Screen.height : (float)Screen.height / designedHeightForSize;
    private float increaseScaleFactorWidth => Screen.width <= designedWidthForSize ? (float)designedWidthForSize / Screen.width : (float)Screen.width / designedWidthForSize;
    private float increaseScaleFactorHeight => Screen.height <= designedHeightForSize ? (float)designedHeightForSize / Screen.height : (float)Screen.height / designedHeightForSize;

    private GridLayoutGroup layoutGroup;

    private void Awake()
    {
        layoutGroup = GetComponent<GridLayoutGroup>();
        Resize();
    }

    private void Resize()
    {
        // Screens no larger than 1024×768 in both dimensions keep the layout as authored.
        if (Screen.width <= blockedResizeWidth && Screen.height <= blockedResizeHeight) { return; }
        // It is read before any change, so the recomputed cells keep the authored proportions.
        var aspectRatio = layoutGroup.cellSize.x / layoutGroup.cellSize.y;

        // When the width differs from the design by less than one cell but the height differs by
        // at least one cell, the constraint count rises by one.
        if(deltaWidth < layoutGroup.cellSize.x && deltaHeight >= layoutGroup.cellSize.y)
        {
            layoutGroup.constraintCount = layoutGroup.constraintCount + 1;
        }

        Vector2 spacingResized = layoutGroup.spacing * new Vector2(reduceScaleFactorWidth, reduceScaleFactorHeight);

        layoutGroup.spacing = spacingResized;
        layoutGroup.padding.left = Mathf.RoundToInt(layoutGroup.padding.left * reduceScaleFactorWidth);
        layoutGroup.padding.right = Mathf.RoundToInt(layoutGroup.padding.right * reduceScaleFactorWidth);
        layoutGroup.padding.top = Mathf.RoundToInt(layoutGroup.padding.top * reduceScaleFactorHeight);
        layoutGroup.padding.bottom = Mathf.RoundToInt(layoutGroup.padding.bottom * reduceScaleFactorHeight);

        // This uses the already scaled spacing: rect height 900, count 3 and spacing.y 10 give 300
        // − 30 = 270, and with aspect 1.5 the cells become 405×270.
        float cellHeight = ((RectTransform)transform).rect.height / layoutGroup.constraintCount - spacingResized.y * layoutGroup.constraintCount;
        layoutGroup.cellSize = new Vector2(cellHeight * aspectRatio, cellHeight);
    }
}
