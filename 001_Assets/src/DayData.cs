/*
 * Holds one serializable calendar day: its number, its weekday and a selection flag. Only the
 * selection flag can change after construction, through SetSelectedDay.
 */
using System;
using UnityEngine;

[System.Serializable]
public class DayData
{
	[SerializeField]
	private int day;
	public int Day => day;
	[SerializeField]
	private bool selectedDay = false;
	public bool SelectedDay => selectedDay;

	[SerializeField]
	private DayOfWeek dayOfWeek;
	public DayOfWeek DayOfWeek => dayOfWeek;

	public DayData(int day, DayOfWeek dayOfWeek, bool selectedDay)
	{
		this.day = day;
		this.dayOfWeek = dayOfWeek;

		SetSelectedDay(selectedDay);
	}

	public void SetSelectedDay(bool selected)
	{
		this.selectedDay = selected;
	}
}
