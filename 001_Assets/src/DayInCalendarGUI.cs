using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One day cell of the calendar's month: shows the day number and its selection; a click selects
/// it and hands the day to the month's callback.
/// </summary>
public class DayInCalendarGUI : DataBinded
{
    [SerializeField] private Text dayText;
    [SerializeField] private GameObject selection;

    private DayData dayData;

    public override void SetData(object data)
    {
        base.SetData(data);
        dayData = data as DayData;
        if (dayData == null)
        {
            return;
        }

        dayText.text = dayData.Day.ToString();
        selection.SetActive(dayData.SelectedDay);
    }

    public override object GetData() => dayData;

    public override void OnClick()
    {
        if (dayData == null)
        {
            return;
        }

        transmitDataCallback?.Invoke(dayData);
        dayData.SetSelectedDay(true);
        selection.SetActive(true);
    }

    public void DeSelectThisDay()
    {
        dayData?.SetSelectedDay(false);
        selection.SetActive(false);
    }
}
