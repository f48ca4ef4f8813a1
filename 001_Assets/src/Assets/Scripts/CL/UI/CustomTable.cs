/*
 * Lays out a row of table cells by instantiating a prefab under the row's transform at fixed
 * horizontal steps, and removes cells from the end.
 */
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class CustomTableRow : MonoBehaviour
    {
        [SerializeField] private GameObject cellPrefab;

        private System.Collections.Generic.List<GameObject> cells = 
            new System.Collections.Generic.List<GameObject>();

        private const int STEP_BETWEEN_CELLS = 5;

        public void AddNewCell()
        {
            var newCell = Instantiate(cellPrefab, transform);

            // The position follows the cell's index: the third cell, at index 2, sits at x = 10.
            int index = cells.Count;
            newCell.transform.localPosition = 
                new Vector3(STEP_BETWEEN_CELLS * index, 0);

            cells.Add(newCell);
        }

        public void DeleteCell()
        {
            // Destroys the last cell object and removes its list entry; throws when the row is empty.
            Destroy(cells[cells.Count - 1]);
            cells.RemoveAt(cells.Count - 1);
        }
    }

    public class CustomTableCell : MonoBehaviour
    {
        public int width = 100;

        private void Awake()
        {

        }
    }
}
