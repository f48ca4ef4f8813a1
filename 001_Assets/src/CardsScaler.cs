/*
 * Fits the card grid to the scroll view's height. Awake reads the prefab card size and the grid's
 * cell size, spacing and left padding, then works out a base view height that holds three rows of
 * cards. It subscribes InitCardsScaling to window-mode changes and unsubscribes in OnDestroy.
 * InitCardsScaling scales the card size by current view height over that base and adjusts spacing
 * and padding, while cell size stays fixed.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardsScaler : MonoBehaviour
{
    [SerializeField]
    private GameObject content;
    [SerializeField]
    private NaurashaCardGUI prefabCard;
    [SerializeField]
    private RectTransform cardsScrollView;
    public float Coefficient { get; private set; }

    /// <summary>
    /// These defaults are overwritten in Awake.
    /// </summary>
    private float prefabCardSize = 180;
    private float gridCellWidth = 150;
    private float gridCellHeight = 130;
    private float realOffsetX = 55;
    private float realOffsetY = 35;
    private float anchorDifferenceVertical = 0.69f;
    private float baseCardsviewHeight = 630;
    private const float BORDER_OFFSET = 10;

    private GridLayoutGroup contentGrid;
    private int baseLeftPadding;

    private void Awake()
    {
        contentGrid = content.GetComponent<GridLayoutGroup>();
        baseLeftPadding = contentGrid.padding.left;
        prefabCardSize = prefabCard.GetWindowSize();
        gridCellWidth = contentGrid.cellSize.x;
        gridCellHeight = contentGrid.cellSize.y;
        // Spacing minus the card's overhang beyond its cell, which is the visible gap: spacing 80,
        // card 180, cell 150 gives 50.
        realOffsetX = contentGrid.spacing.x - (prefabCardSize - gridCellWidth);
        realOffsetY = contentGrid.spacing.y - (prefabCardSize - gridCellHeight);
        // Three card heights, two gaps and 20 extra.
        baseCardsviewHeight = prefabCardSize * 3 + realOffsetY * 2 + 20;
        anchorDifferenceVertical = cardsScrollView.anchorMax.y - cardsScrollView.anchorMin.y;
        WindowSettings.OnWindowsModeUpdated += InitCardsScaling;
    }

    private void OnDestroy()
    {
        WindowSettings.OnWindowsModeUpdated -= InitCardsScaling;
    }

    public void InitCardsScaling()
    {
        // Example: view height 945 against a base of 630 gives Coefficient 1.5.
        float viewHeight = GetComponent<RectTransform>().sizeDelta.y * anchorDifferenceVertical;

        Coefficient = viewHeight / baseCardsviewHeight;

        float currCardSize = prefabCardSize * Coefficient;
        // Cell size is fixed, so spacing absorbs the growth: card 180 at 1.5 is 270, and 270 − 150
        // + 55·1.5 = 202.5.
        float cellWidth = currCardSize - gridCellWidth + realOffsetX * Coefficient;
        float cellHeight = currCardSize - gridCellHeight + realOffsetY * Coefficient;
        // Reduces to currCardSize − prefabCardSize, which is the card's growth and 0 at
        // Coefficient 1.
        float leftOffset = currCardSize - gridCellWidth - (prefabCardSize - gridCellWidth);

        contentGrid.spacing = new Vector2(cellWidth, cellHeight);
        contentGrid.padding.top = Mathf.RoundToInt((currCardSize - gridCellHeight) / 2 + BORDER_OFFSET * Coefficient);
        // Adds to the original left padding, so repeated calls give the same result.
        contentGrid.padding.left = Mathf.RoundToInt(baseLeftPadding + leftOffset);
    }

}
