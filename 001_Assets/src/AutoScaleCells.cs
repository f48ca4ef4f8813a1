/*
 * Sets the grid's cell size so that gridSize.x by gridSize.y cells fill the rect, in whole pixels
 * minus spacing; it runs only when ResizeCells is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoScaleCells : MonoBehaviour
    {
        public GridLayoutGroup grid;
        public RectTransform rect;
        public Vector2 gridSize;
        
        public void ResizeCells()
        {
            var dimentionX = Mathf.Abs((int)(System.Math.Truncate(rect.rect.width / gridSize.x)));
            var dimentionY = Mathf.Abs((int)(System.Math.Truncate(rect.rect.height / gridSize.y)));
            // Example: width 1000 and gridSize.x 3 give 333, and spacing 10 leaves 323.
            grid.cellSize = new Vector2(dimentionX - grid.spacing.x, dimentionY - grid.spacing.y);
        }
    }
