/*
 * Base for a row widget: non-null row data fills its cells and shows it, while null data hides it,
 * as the table view does for widgets past the end of its data.
 */
using UnityEngine;

namespace Assets.Scripts.CL
{
	public abstract class TableRowGUI<D, T> : DataHolderGUI<D> where D : TableRowData<T> where T : RowElementInputFieldData
	{
		public RectTransform rectTransform;

		public abstract int GetColumnsCount();
		public abstract float GetWidthOfTableElement();

		public override void SetData(D data)
		{
			base.SetData(data);
			if (data != null)
			{
				SetRowElements();
				ShowModel(true);
			}
			else
			{
				ShowModel(false);
			}
		}
		protected abstract void SetRowElements();
	}
}
