/*
 * Keeps a table as a list of rows, each holding a list of cells of type T, and edits it in place.
 * Rows are added, removed or inserted in the list itself; columns are changed by editing every
 * row's cell list at the same index. Each edit ends in UpdateDataElements, which assigns the list
 * back through the DataElements property. SetUpView hands rows to view elements by position.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.CL
{
	public class TableRowViewGeneric<D, M, T>: FlexibleSizeDataView<D, M> where D:TableRowData<T> 
        where M: TableRowGUI<D, T> where T : RowElementInputFieldData, new()
    {

        public int amountOfColumns
        {
            get
            {
                // Reads the column count from the first row only, so at least one row must exist;
                // the column edits below keep every row at the same count.
                return DataElements[0].Columns.Count;
            }
        }

        public int amountOfRows
        {
            get
            {
                return DataElements.Count;
            }
        }

        public void InitDataElements()
        {
            DataElements = new List<D>();
        }

        public override void SetUpView()
        {
            for (int index = 0; index < ViewElements.Count; index++)
            {
                DataHolderGUI<D> viewElement = ViewElements[index];

                // View elements past the last row get null; e.g. 5 view elements and 3 rows leave
                // elements 3 and 4 with null.
                D data = dataElements.Count <= index? null : dataElements[index];

                viewElement.SetData(data);
            }
        }

        public void UpdateDataElements()
        {
            // Reassigns the same list through the property rather than the field, so the
            // property's setter runs after each edit.
            DataElements = dataElements;
        }

        public void AddRow(D data)
        {
            dataElements.Add(data);
            UpdateDataElements();
        }
        public void RemoveRow( int index)
        {
            dataElements.RemoveAt(index);
            UpdateDataElements();
        }

        public void AddColumn()
        {
            for (int index = 0; index < DataElements.Count; index++)
            {
                dataElements[index].Columns.Add(new T());
            }
            UpdateDataElements();
        }
        public void RemoveColumn(int index)
        {
            for (int i = 0; i < DataElements.Count; i++)
            {
                dataElements[i].Columns.RemoveAt(index); 
            }
            UpdateDataElements();
        }

        public void InsertRowToTable(int insertIndex, D data)
        {
            dataElements.Insert(insertIndex, data);
            UpdateDataElements();
        }

        public void InsertColumnToTable( int insertIndex)
        {
            int countOfRows = dataElements.Count;
            for (int index = 0; index < countOfRows; index++)
            {
                dataElements[index].Columns.Insert(insertIndex, new T());
            }
            UpdateDataElements();
        }

        public float GetHeightOfTableElement()
        {
            return ViewElements[0].rectTransform.rect.height;
        }

        public float GetWidthOfTableElement()
        {
            return ViewElements[0].GetWidthOfTableElement();
        }
    }
}
