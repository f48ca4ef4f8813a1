/*
 * Lays out the cells of one table row side by side by setting their anchors: each cell gets a
 * share of the parent width proportional to its Fraction, with a fixed gap of
 * CustomTableBlock.StepBetweenCells between neighbours. SetUpView binds data to views and
 * refreshes the list of active cells.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class CustomTableRowElementsView : FlexibleSizeDataView<CustomRowElementData, CustomRowElementGUI>
    {
        [SerializeField]
        private RectTransform parentRectTransform;

        private List<CustomRowElementGUI> activeCells = new List<CustomRowElementGUI>();

        public List<CustomRowElementGUI> ActiveCells => activeCells;

        private const float MAX_ANCHOR_VALUE = 1.0f;
        private const float MIN_ANCHOR_VALUE = 0.0f;

        public override void SetUpView()
        {
            for (int i = 0; i < ViewElements.Count; ++i)
            {
                // Views beyond the number of data elements get null data.
                ViewElements[i].SetData(dataElements.Count > i ? dataElements[i] : null);
            }

            UpdateOnlyActiveCellsList();
        }

        private void UpdateOnlyActiveCellsList()
        {
            // Recomputed on every SetUpView; only views whose GetState is true are kept.
            activeCells = ViewElements.Where(cell => cell.GetState()).ToList();
        }

        public void UpdateSizesAndPositionsOfRowElements()
        {
            float stepAsPartOfParent = CustomTableBlock.StepBetweenCells / parentRectTransform.rect.width;
            // Worked example: width 500 and step 10 give a step of 0.02; with three elements each
            // share is (1 - 0.04) / 3 = 0.32, so fractions of 1 give anchors 0 to 0.32, 0.34 to
            // 0.66 and 0.68 to 1. With no data elements the loop below does nothing.
            float partForEachView = (MAX_ANCHOR_VALUE - stepAsPartOfParent * (DataElements.Count - 1)) / DataElements.Count;
            float prevAnchorValue = MIN_ANCHOR_VALUE;
            for (int i = 0; i < DataElements.Count; ++i)
            {
                float currentAnchorValue = prevAnchorValue + partForEachView * DataElements[i].RowElementInfo.Fraction.Value;
                if (i == DataElements.Count - 1)
                {
                    // The last cell always ends at the right edge, absorbing rounding and
                    // fractions that don't sum to the element count.
                    currentAnchorValue = MAX_ANCHOR_VALUE;
                }

                UpdateSizeAndPositionOfRowElement(i, currentAnchorValue, prevAnchorValue);
                prevAnchorValue = currentAnchorValue + stepAsPartOfParent;
            }
        }

        private void UpdateSizeAndPositionOfRowElement(int index, float anchorMax, float anchorMin)
        {
            RectTransform rectOfRowElementView = ViewElements[index].GetRectTransform();
            rectOfRowElementView.anchorMin = new Vector2(anchorMin, MIN_ANCHOR_VALUE);
            rectOfRowElementView.anchorMax = new Vector2(anchorMax, MAX_ANCHOR_VALUE);
            // Zero offsets make the rect match its anchors exactly, at full row height.
            rectOfRowElementView.offsetMax = Vector2.zero;
            rectOfRowElementView.offsetMin = Vector2.zero;
        }

        ///<summary>
        ///Добавить элемент ряда в представление
        ///</summary>
        public void Add(CustomRowElementData data)
        {
            // Only appends to the backing list; UpdateData then reassigns it through the
            // DataElements property.
            dataElements.Add(data);
        }

        public void UpdateData()
        {
            DataElements = dataElements;
        }

        public float GetWidthOfTableElement()
        {
            // Needs at least one view, or the index throws.
            return ViewElements[0].GetRectTransform().rect.width;
        }
    }
}
