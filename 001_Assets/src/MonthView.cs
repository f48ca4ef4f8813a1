/*
 * Shows the days of a month. Assigning DataElements passes each item to its view element. Choosing
 * a day clears every selection in the month before the caller's callback runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class MonthView : ListView
{
	public override List<object> DataElements
	{
		get => _dataElements;
		set
		{
			_dataElements = value;
			SetUp();
		}
	}

	/// <summary>
	/// View elements past the end of the data get null, so 31 cells with 28 days leave 3 cells
	/// empty.
	/// </summary>
	protected override void SetUp(int num = 0)
	{
		for (int i = 0; i < ViewElements.Count; i++)
		{
			ViewElements[i].SetData(_dataElements.Count > i ? _dataElements[i] : null, callback);
		}
	}

	Action<object> callback;
	/// <summary>
	/// Set this before assigning DataElements, because SetUp hands out the wrapped callback as it
	/// is at that moment.
	/// </summary>
	public void SetChooseDayCallback(Action<object> callback)
	{
		this.callback = (obj) =>
		{
			DeSelectAllDaysInMonth();
			callback.Invoke(obj);
		};
	}

	public void DeSelectAllDaysInMonth()
	{
		// Cast throws if any view element is not a DayInCalendarGUI.
		ViewElements.Cast<DayInCalendarGUI>().ToList().ForEach((day) => day.DeSelectThisDay());
	}

}
