/*
 * Creates, places and re-places thin border widgets over a table whose rows are the children of
 * rowsRectTransform and whose columns are read from the children of the first row. Each border is
 * a BorderResizer instantiated from a horizontal or vertical prefab and stored in rowBorders or
 * columnBorders. It is positioned from its row or column rect and given that element's sibling
 * index plus the current callbacks. The Set...Actions methods need to run before borders are
 * created, because the callback values are handed to a border only when InitBorderResizer runs at
 * creation. After any row or column change, UpdateBordersShiftingAndResizing pairs border i with
 * child i again and recomputes every position and size.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class CustomTableBorderBuilder : MonoBehaviour
    {
        [SerializeField]
        private RectTransform rowsRectTransform;

        [SerializeField]
        private BorderResizer borderPrefabHorizontal;

        [SerializeField]
        private BorderResizer borderPrefabVertical;

        [SerializeField]
        private Transform rowBordersTransform;

        [SerializeField]
        private Transform columnBordersTransform;

        /// <summary>
        /// The row callbacks and the column add and remove callbacks have no initializer and stay
        /// null until their setter assigns them; only the column drag callbacks start as no-op
        /// lambdas.
        /// </summary>
        private event Action<int> onRowAdderBorderClicked;
        private event Action<int> onRowRemoverBorderClicked;
        private event Action<int> onColumnAdderBorderClicked;
        private event Action<int> onColumnRemoverBorderClicked;
        private event Action<int> onRowResizerBorderBeginDrag;
        private event Action<Vector2, int> onRowResizerBorderDrag;
        private event Action<int> onRowResizerBorderEndDrag;
        private event Action<int> onColumnResizerBorderBeginDrag = (a) => { };
        private event Action<Vector2, int> onColumnResizerBorderDrag = (a, b) => { };
        private event Action<int> onColumnResizerBorderEndDrag = (a) => { };
        /// <summary>
        /// Index of the first row, whose children serve as the column list for every column border.
        /// </summary>
        private const int INDEX_OF_FIRST_ELEMENT = 0;
        /// <summary>
        /// Border i in each list belongs to child i of rowsRectTransform, or of the first row for
        /// columns; UpdateBordersShiftingAndResizing depends on this pairing.
        /// </summary>
        private List<BorderResizer> rowBorders = new List<BorderResizer>();
        private List<BorderResizer> columnBorders = new List<BorderResizer>();

        public void SetAddAndRemoveRowBorderActions(Action<int> onRowAdderBorderClicked, Action<int> onRowRemoverBorderClicked)
        {
            this.onRowAdderBorderClicked = onRowAdderBorderClicked;
            this.onRowRemoverBorderClicked = onRowRemoverBorderClicked;
        }

        public void SetAddAndRemoveColumnBorderActions(Action<int> onColumnAdderBorderClicked, Action<int> onColumnRemoverBorderClicked)
        {
            this.onColumnAdderBorderClicked = onColumnAdderBorderClicked;
            this.onColumnRemoverBorderClicked = onColumnRemoverBorderClicked;
        }

        public void SetOnRowBorderDragActions(
            Action<int> onRowResizerBorderBeginDrag,
            Action<Vector2, int> onRowResizerBorderDrag,
            Action<int> onRowResizerBorderEndDrag)
        {
            this.onRowResizerBorderBeginDrag = onRowResizerBorderBeginDrag;
            this.onRowResizerBorderDrag = onRowResizerBorderDrag;
            this.onRowResizerBorderEndDrag = onRowResizerBorderEndDrag;
        }

        public void SetOnColumnBorderDragActions(
            Action<int> onColumnResizerBorderBeginDrag,
            Action<Vector2, int> onColumnResizerBorderDrag,
            Action<int> onColumnResizerBorderEndDrag)
        {
            this.onColumnResizerBorderBeginDrag = onColumnResizerBorderBeginDrag;
            this.onColumnResizerBorderDrag = onColumnResizerBorderDrag;
            this.onColumnResizerBorderEndDrag = onColumnResizerBorderEndDrag;
        }

        public void AddNewRowBorder()
        {
            // Trailing children may be inactive, so the new row is taken as the last active child
            // rather than simply the last child.
            Transform newRowTransform = GetLastActiveChild(rowsRectTransform);
            CreateNewRowBorder(newRowTransform);

            // Adding a row can move the others, so every existing border is re-placed, not just
            // the new one.
            UpdateBordersShiftingAndResizing();
        }

        public void AddNewColumnBorder()
        {
            Transform firstRowTransform = rowsRectTransform.GetChild(INDEX_OF_FIRST_ELEMENT);
            // Columns are taken from the first row only, so every row is treated as sharing its
            // column layout.
            Transform newColumnTransform = GetLastActiveChild(firstRowTransform);
            CreateNewColumnBorder(newColumnTransform);

            UpdateBordersShiftingAndResizing();
        }

        public void ResetAndSpawnBordersThroughoutTable()
        {
            DeleteAllBorders();

            // Iterating a Transform visits every child, active or not, so each row child gets a
            // border and the list order matches the child order.
            foreach (Transform row in rowsRectTransform)
            {
                CreateNewRowBorder(row);
            }

            foreach (Transform column in rowsRectTransform.GetChild(INDEX_OF_FIRST_ELEMENT))
            {
                CreateNewColumnBorder(column);
            }
        }

        private void DeleteAllBorders()
        {
            DeleteAllBordersFromList(rowBorders);
            DeleteAllBordersFromList(columnBorders);
        }

        private void DeleteAllBordersFromList(List<BorderResizer> borders)
        {
            // Destroy only marks the objects for removal later in the frame; clearing the list
            // right after keeps the destroyed borders from being paired with rows again.
            foreach (BorderResizer border in borders)
            {
                Destroy(border.gameObject);
            }

            borders.Clear();
        }

        private void CreateNewRowBorder(Transform row)
        {
            BorderResizer newRowBorder = Instantiate(borderPrefabHorizontal, rowBordersTransform);
            rowBorders.Add(newRowBorder);
            SetRowBorderByRowRect(row, newRowBorder);
            // The border's order number comes from the row's sibling index, not from its position
            // in rowBorders.
            InitBorderResizer(
                newRowBorder,
                row.GetSiblingIndex(),
                onRowAdderBorderClicked,
                onRowRemoverBorderClicked,
                onRowResizerBorderBeginDrag,
                onRowResizerBorderDrag,
                onRowResizerBorderEndDrag
                );
        }

        private void CreateNewColumnBorder(Transform column)
        {
            BorderResizer newColumnBorder = Instantiate(borderPrefabVertical, columnBordersTransform);
            columnBorders.Add(newColumnBorder);
            SetColumnBorderByColumnRect(column, newColumnBorder);
            InitBorderResizer(
                newColumnBorder,
                column.GetSiblingIndex(),
                onColumnAdderBorderClicked,
                onColumnRemoverBorderClicked,
                onColumnResizerBorderBeginDrag,
                onColumnResizerBorderDrag,
                onColumnResizerBorderEndDrag
                );
        }

        public void UpdateBordersShiftingAndResizing()
        {
            // GetChild throws if rowsRectTransform has fewer children than there are row borders;
            // the same holds for the first row and columnBorders below.
            for (int i = 0; i < rowBorders.Count; ++i)
            {
                Transform currentRowTransform = rowsRectTransform.GetChild(i);
                SetRowBorderByRowRect(currentRowTransform, rowBorders[i]);
            }

            Transform firstRowTransform = rowsRectTransform.GetChild(INDEX_OF_FIRST_ELEMENT);
            for (int i = 0; i < columnBorders.Count; ++i)
            {
                Transform currentColumnTransform = firstRowTransform.GetChild(i);
                SetColumnBorderByColumnRect(currentColumnTransform, columnBorders[i]);
            }
        }

        private void SetRowBorderByRowRect(Transform row, BorderResizer border)
        {
            RectTransform rowRect = row.gameObject.GetComponent<RectTransform>();
            (float posForBorder, float widthForBorder) = CalcPosAndWidthForRowBorder(rowRect);
            SetPosAndSizeToRowBorder(border, posForBorder, widthForBorder);
        }

        private void SetColumnBorderByColumnRect(Transform column, BorderResizer border)
        {
            RectTransform columnRect = column.gameObject.GetComponent<RectTransform>();
            (float posForBorder, float heightForBorder) = CalcPosAndWidthForColumnBorder(columnRect);
            SetPosAndSizeToColumnBorder(border, posForBorder, heightForBorder);
        }

        private (float posForBorder, float widthForBorder) CalcPosAndWidthForRowBorder(RectTransform rectRow)
        {
            // Row border y is the row's local y minus its height, e.g. a row at y -40 with height
            // 30 gives -70.
            float posForBorder = rectRow.localPosition.y - rectRow.rect.height;
            float widthForBorder = rectRow.rect.width;

            return (posForBorder, widthForBorder);
        }

        private (float, float) CalcPosAndWidthForColumnBorder(RectTransform rectColumn)
        {
            // Column border x is the column's local x plus its width, e.g. x 100 and width 80 give
            // 180; its height is that of the whole rows rect so one line crosses every row.
            float posForBorder = rectColumn.localPosition.x + rectColumn.rect.width;
            float heightForBorder = rowsRectTransform.rect.height;

            return (posForBorder, heightForBorder);
        }

        private void SetPosAndSizeToRowBorder(BorderResizer borderResizer, float positionForBorder, float widthOfBorder)
        {
            // Thickness equals the gap between cells so the border fills that gap; x stays 0 and
            // the width spans the row.
            Vector2 newSize = new Vector2(widthOfBorder, CustomTableBlock.StepBetweenCells);
            Vector2 newPosition = new Vector2(0, positionForBorder);
            borderResizer.SetPosAndSizeToBorder(newPosition, newSize);
        }

        private void SetPosAndSizeToColumnBorder(BorderResizer borderResizer, float positionForBorder, float heightOfBorder)
        {
            // Same as for rows with the axes swapped: gap-wide, full table height, y fixed at 0.
            Vector2 newSize = new Vector2(CustomTableBlock.StepBetweenCells, heightOfBorder);
            Vector2 newPosition = new Vector2(positionForBorder, 0);
            borderResizer.SetPosAndSizeToBorder(newPosition, newSize);
        }

        private void InitBorderResizer(
            BorderResizer borderResizer,
            int index,
            Action<int> onPlusClicked,
            Action<int> onMinusClicked,
            Action<int> onBeginDrag,
            Action<Vector2, int> onDrag,
            Action<int> onEndDrag
            )
        {
            // The index is the element's sibling index, and the callbacks are whatever the fields
            // hold at this moment.
            borderResizer.SetOrderNumber(index);
            borderResizer.SetCallbackOnPlusButtonClicked(onPlusClicked);
            borderResizer.SetCallbackOnMinusButtonClicked(onMinusClicked);
            borderResizer.SetCallbackOnBeginDrag(onBeginDrag);
            borderResizer.SetCallbackOnDrag(onDrag);
            borderResizer.SetCallbackOnEndDrag(onEndDrag);
        }

        public void DeleteLastColumnBorder()
        {
            // With no column borders Count - 1 is -1 and the indexer throws
            // ArgumentOutOfRangeException.
            BorderResizer lastBorder = columnBorders[columnBorders.Count - 1];
            // Removed from the list before Destroy and the re-layout, so the remaining borders are
            // paired only with children 0 to Count - 1.
            columnBorders.RemoveAt(columnBorders.Count - 1);
            Destroy(lastBorder.gameObject);

            UpdateBordersShiftingAndResizing();
        }

        public void DeleteLastRowBorder()
        {
            BorderResizer lastBorder = rowBorders[rowBorders.Count - 1];
            rowBorders.RemoveAt(rowBorders.Count - 1);
            Destroy(lastBorder.gameObject);

            UpdateBordersShiftingAndResizing();
        }

        private Transform GetLastActiveChild(Transform parentTransform)
        {
            // Walks children from last to first and stops at the first active one, e.g. A active,
            // B active, C inactive gives B. If none is active the loop ends on child 0 and returns
            // it; with no children it returns null.
            int firstActivatedIndex = parentTransform.childCount - 1;
            Transform lastActiveChild = null;
            for (int i = firstActivatedIndex; i >= 0; --i)
            {
                lastActiveChild = parentTransform.GetChild(i);
                if (lastActiveChild.gameObject.activeSelf)
                {
                    break;
                }
            }
            return lastActiveChild;
        }

        ///<summary>Установить состояние включенности для всех границ - для режима таблицы</summary>
        public void SetStateForAllBorders(bool generalState)
        {
            // The requested state is resolved against the canvas mode first, and the single result
            // goes to every row and column border alike.
            bool finalState = CanvasCL.Mode.ResolveBool(ModeCheckBool.EditAnd, generalState);
            foreach (BorderResizer rowBorder in rowBorders)
            {
                rowBorder.SetStateToBorder(finalState);
            }
            foreach (BorderResizer columnBorder in columnBorders)
            {
                columnBorder.SetStateToBorder(finalState);
            }
        }
    }
}
