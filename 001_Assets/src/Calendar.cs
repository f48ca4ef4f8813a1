using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Date and time picker of the class schedule: a month of days (MonthView), the hour and minute
/// fields and month paging. SelectedTime is the picked date with the entered time; EndlessTime
/// stands for a lesson without an end.
/// </summary>
public class Calendar : MonoBehaviour
{
    private const string SERVER_FORMAT = "yyyy-MM-ddTHH:mm:ss.fffffffzzz";
    private const string DATE_WITH_POINT_FORMAT = "dd.MM.yyyy";
    private const string SHORT_TIME_FORMAT = "HH:mm";
    private const string MONTH_LABEL_FORMAT = "MMMM yyyy";

    [SerializeField] private GameObject calendarWindow;
    [SerializeField] private CalendarPanelPreparator panelPreparator;
    [SerializeField] private MonthView monthView;
    [SerializeField] private Text monthLabel;
    [SerializeField] private InputField hoursField;
    [SerializeField] private InputField minutesField;

    public DateTime SelectedTime { get; private set; }

    public DateTime EndlessTime => DateTime.MaxValue;

    private DateTime shownMonth;

    public static string ConvertToServerFormat(DateTime time) => time.ToString(SERVER_FORMAT, CultureInfo.InvariantCulture);

    public static string ConvertToDateWithPoint(DateTime time) => time.ToString(DATE_WITH_POINT_FORMAT, CultureInfo.InvariantCulture);

    public static string ConvertToShortTime(DateTime time) => time.ToString(SHORT_TIME_FORMAT, CultureInfo.InvariantCulture);

    private void Awake()
    {
        panelPreparator.GetCalendarEnvironmentData();
        monthView.SetChooseDayCallback(OnDayChosen);
    }

    public void ShowCalendarWithInputTime(DateTime time, bool isEndTimeMode)
    {
        SelectedTime = time;
        hoursField.text = time.Hour.ToString("00");
        minutesField.text = time.Minute.ToString("00");
        panelPreparator.PrepareCalendarPanelByMode(isEndTimeMode);
        calendarWindow.SetActive(true);
        ShowMonth(new DateTime(time.Year, time.Month, 1));
    }

    public void HideCalendar()
    {
        panelPreparator.PrepareToHideCalendarPanel();
        calendarWindow.SetActive(false);
    }

    public void ShowNextMonth() => ShowMonth(shownMonth.AddMonths(1));

    public void ShowPreviousMonth() => ShowMonth(shownMonth.AddMonths(-1));

    /// <summary>
    /// Hours 0-23 and minutes 0-59 from the fields; other input keeps the previous time.
    /// </summary>
    public void OnTimeChanged()
    {
        if (int.TryParse(hoursField.text, out int hours) && hours >= 0 && hours < 24
            && int.TryParse(minutesField.text, out int minutes) && minutes >= 0 && minutes < 60)
        {
            SelectedTime = SelectedTime.Date.AddHours(hours).AddMinutes(minutes);
        }
    }

    /// <summary>
    /// The month starts with empty cells up to its first weekday (weeks start on Monday).
    /// </summary>
    private void ShowMonth(DateTime month)
    {
        shownMonth = month;
        monthLabel.text = month.ToString(MONTH_LABEL_FORMAT, CultureInfo.CurrentCulture);

        var days = new List<object>();
        int emptyCells = ((int)month.DayOfWeek + 6) % 7;
        for (int i = 0; i < emptyCells; i++)
        {
            days.Add(null);
        }

        for (var day = month; day.Month == month.Month; day = day.AddDays(1))
        {
            days.Add(new DayData(day.Day, day.DayOfWeek, day.Date == SelectedTime.Date));
        }

        monthView.DataElements = days;
    }

    private void OnDayChosen(object data)
    {
        var day = (DayData)data;
        SelectedTime = new DateTime(shownMonth.Year, shownMonth.Month, day.Day).Add(SelectedTime.TimeOfDay);
    }
}
