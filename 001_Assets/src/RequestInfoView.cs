/*
 * Fills each slot with the item at the same index, clears slots beyond the data, and shows the
 * scroll slider only for more than five items.
 */
using UnityEngine;

public class RequestInfoView : ListView
{
	/// <summary>
	/// Hides the base constant, so ShowScrollBar here compares against 5.
	/// </summary>
	private new const int SCROLL_BAR_SHOW_BORDER = 5;

	public override System.Collections.Generic.List<object> DataElements
	{
		get
		{
			return _dataElements;
		}
		set
		{
			_dataElements = value;
			for (int i = 0; i < ViewElements.Count; i++)
			{
				if (_dataElements.Count - 1 < i)
				{
					ViewElements[i].SetData(null);
				}
				else
				{
					ViewElements[i].SetData(_dataElements[i]);
				}
			}
			ShowScrollBar();
		}
	}

	private void ShowScrollBar()
	{
		_slider.gameObject.SetActive(_dataElements.Count > SCROLL_BAR_SHOW_BORDER);
	}
}
