/*
 * Keeps table rows as a data list drawn on a set of row widgets. SetUpView gives widget i the i-th
 * row, or null when there are fewer rows, then rebuilds the active-row list from widgets whose
 * state is on. Row and column edits change the data list in place and then re-set it through the
 * DataElements property. Row and column counts are read from the active widgets, so they reflect
 * the last SetUpView rather than edits made since.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.CL
{
	public class TableViewGeneric<D, M, T> : FlexibleSizeDataView<D, M>
		where D : TableRowData<T>
		where M : TableRowGUI<D, T>
		where T : RowElementInputFieldData, new()
	{
		private List<M> activeRows = new List<M>();
		public int AmountOfRows => ActiveRows.Count;
		public int AmountOfColumns => ActiveRows[0].GetColumnsCount();
		public List<M> ActiveRows => activeRows;

		public void InitDataElements()
		{
			DataElements = new List<D>();
		}

		public override void SetUpView()
		{
			for (int i = 0; i < ViewElements.Count; i++)
			{
				D data;
				if (dataElements.Count <= i)
				{
					data = null;
				}
				else
				{
					data = dataElements[i];
				}
				ViewElements[i].SetData(data);
			}

			AfterTableUpdated();
		}

		protected virtual void AfterTableUpdated()
		{
			UpdateOnlyActiveRowsList();
		}
		private void UpdateOnlyActiveRowsList()
		{
			// Filtered after every SetData call, so the list matches this refresh only.
			List<M> onlyActiveRows = ViewElements.Where(cell => cell.GetState()).ToList();
			activeRows = onlyActiveRows;
		}
		public void UpdateDataElements()
		{
			DataElements = dataElements;
		}

		public void AddLastRow(D data)
		{
			InsertRow(AmountOfRows, data);
		}

		public void InsertRow(int insertIndex, D data)
		{
			// Runs before insertion, so the new row copies widths from the current first row; with
			// no rows yet, its cells keep default fractions.
			UpdateColumnFractionsByExistingFractions(data.Columns);
			dataElements.Insert(insertIndex, data);

			UpdateDataElements();
		}

		public void DeleteRow(int index)
		{
			dataElements.RemoveAt(index);
			UpdateDataElements();
		}

		public void AddLastColumn()
		{
			InsertColumn(AmountOfColumns);
		}

		public void InsertColumn(int index)
		{
			for (int i = 0; i < AmountOfRows; i++)
			{
				dataElements[i].Columns.Insert(index, new T());
			}
			UpdateDataElements();
		}
		public void DeleteColumn(int index)
		{
			for (int i = 0; i < DataElements.Count; i++)
			{
				dataElements[i].Columns.RemoveAt(index);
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
		private void UpdateColumnFractionsByExistingFractions(List<T> columnList)
		{
			if (DataElements.Count > 0)
			{
				for (int i = 0; i < columnList.Count; i++)
				{
					// Cell i of the new row takes cell i's fraction from row 0, so the new row
					// must not have more cells than row 0.
					float fraction = DataElements[0].Columns[i].Fraction.Value;
					columnList[i].Fraction.SetNewFraction(fraction);
				}
			}
		}
	}
}
