/*
 * On Start, sizes each cell so that columns × rows cells fill the parent rect; for example,
 * 800×600 with 4 columns and 3 rows gives 200×200 cells.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridCellSizeScale : MonoBehaviour
{
    [SerializeField]
    private GridLayoutGroup gridLayout;
    [SerializeField]
    private RectTransform parentRect;
    [SerializeField]
    private int rows;
    [SerializeField]
    private int columns;

    private void Start()
    {
        SetCellSize();
    }

    private void SetCellSize()
    {
        gridLayout.cellSize = new Vector2(parentRect.rect.width / columns, parentRect.rect.height / rows);
    }
}
