/*
 * Generic table block that forwards row and column edits to its table view and resizes its own
 * rect by one cell at a time. New rows are built from fresh default cells, one per current column,
 * and wrapped by the subclass's GatherDataForRow. Each resize takes one cell size plus a 10-pixel
 * gap in content space and converts it to canvas pixels. That pixel delta is applied to sizeDelta,
 * and the grid steps from the same conversion go to OnResizedInSteps.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Assets.Scripts.CL
{
	public abstract class TableBlock<V, D, M, T> : BlockWithShowInReportSwitching
		where V : TableViewGeneric<D, M, T>
		where D : TableRowData<T>
		where M : TableRowGUI<D, T>
		where T : RowElementInputFieldData, new()
	{
		private const int STEP_BETWEEN_CELLS = 10;
		[SerializeField] protected V tableView;
		protected abstract D GatherDataForRow(List<T> columnsList);
		private float currentHeightOfTableElement => tableView.GetHeightOfTableElement();
		private float currentWidthOfTableElement => tableView.GetWidthOfTableElement();
		public static float StepBetweenCells => STEP_BETWEEN_CELLS;
		protected override void Awake()
		{
			// Base setup runs first, then the view gets an empty data list so rows can be added.
			base.Awake();
			InitTable();
		}
		protected virtual void InitTable()
		{
			tableView.InitDataElements();
		}

		protected virtual void AddRow(int index)
		{
			List<T> columns = new List<T>();
			// AmountOfColumns reads the first active row widget, so at least one row must be
			// showing when this runs.
			for (int i = 0; i < tableView.AmountOfColumns; i++)
			{
				columns.Add(new T());
			}
			// InsertRow copies column fractions from the current first row onto these new cells,
			// keeping column widths aligned.
			tableView.InsertRow(index, GatherDataForRow(columns));
		}

		protected void AddLastRow()
		{
			List<T> columns = new List<T>();
			for (int i = 0; i < tableView.AmountOfColumns; i++)
			{
				columns.Add(new T());
			}
			tableView.AddLastRow(GatherDataForRow(columns));
		}
		protected virtual void DeleteRow(int index)
		{
			tableView.DeleteRow(index);
		}
		protected void DeleteLastRow()
		{
			// AmountOfRows counts active row widgets from the last view refresh, not data entries.
			tableView.DeleteRow(tableView.AmountOfRows - 1);
		}
		protected virtual void AddColumn(int index)
		{
			tableView.InsertColumn(index);
		}
		protected void AddLastColumnToTable()
		{
			tableView.AddLastColumn();
		}
		public virtual void DeleteColumn(int index)
		{
			tableView.DeleteColumn(index);
		}
		protected void IncreaseBackgroundHeight()
		{
			(Vector2 contentPixelsDelta, Vector2Int steps) = GetHeightDeltaInPixelsAndSteps();
			// Only the height changes, by exactly one row plus the gap in canvas pixels.
			ownRectTransform.sizeDelta = new Vector2(ownRectTransform.sizeDelta.x, ownRectTransform.sizeDelta.y + contentPixelsDelta.y);
			// Steps come from the same conversion as the pixels, so grid size and rect size move
			// together.
			OnResizedInSteps(Vector2Int.zero, steps);
		}
		protected void DecreaseBackgroundHeight()
		{
			(Vector2 contentPixelsDelta, Vector2Int steps) = GetHeightDeltaInPixelsAndSteps();
			ownRectTransform.sizeDelta = new Vector2(ownRectTransform.sizeDelta.x, ownRectTransform.sizeDelta.y - contentPixelsDelta.y);
			// Negated steps mirror IncreaseBackgroundHeight, so the two cancel out if the row
			// height has not changed in between.
			OnResizedInSteps(Vector2Int.zero, -steps);
		}
		private (Vector2, Vector2Int) GetHeightDeltaInPixelsAndSteps()
		{
			// Example: a 40-pixel row gives 10 + 40 = 50 content pixels; the conversion also
			// reports how many grid steps that spans.
			float height = StepBetweenCells + currentHeightOfTableElement;
			Vector2 pixelsInContentSpace = new Vector2(0, height);
			return (ContentPixelsToCanvasPixels(pixelsInContentSpace, out Vector2Int steps), steps);
		}

		protected void IncreaseBackgroundWidth()
		{
			(Vector2 contentPixelsDelta, Vector2Int steps) = GetWidthDeltaInPixelsAndSteps();
			ownRectTransform.sizeDelta = new Vector2(ownRectTransform.sizeDelta.x + contentPixelsDelta.x, ownRectTransform.sizeDelta.y);
			OnResizedInSteps(Vector2Int.zero, steps);
		}
		protected void DecreaseBackgroundWidth()
		{
			(Vector2 contentPixelsDelta, Vector2Int steps) = GetWidthDeltaInPixelsAndSteps();
			ownRectTransform.sizeDelta = new Vector2(ownRectTransform.sizeDelta.x - contentPixelsDelta.x, ownRectTransform.sizeDelta.y);
			OnResizedInSteps(Vector2Int.zero, -steps);
		}

		protected (Vector2, Vector2Int) GetWidthDeltaInPixelsAndSteps()
		{
			// The element width is read from the first row widget, plus the same 10-pixel gap.
			float width = StepBetweenCells + currentWidthOfTableElement;
			Vector2 pixelsInContentSpace = new Vector2(width, 0);
			return (ContentPixelsToCanvasPixels(pixelsInContentSpace, out Vector2Int steps), steps);
		}
	}
}
