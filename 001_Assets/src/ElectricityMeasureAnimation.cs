/*
 * Chooses a boy animation for an electricity reading. Init parses comma-separated tag rows into a
 * set of borders. Play looks up borders by the current task id, passing a default row id as well.
 * It then compares the absolute reading against three ascending thresholds to pick one of four
 * animation names. Init fills the set that this lookup searches.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Globalization;

public class ElectricityMeasureAnimation : IMeasureAnimation
{
    private const string ELECTRICITY_ANIMATION_DATA = "ElectricityAnimationData";

    private const string ELECTRICITY_BORDERS_DEFAULT = "Electricity_Borders_Default";

    private const string ELECTRICITY_SPEC_ANIM_ZERO = "Boy_Tesla_Finish_Zero";
    private const string ELECTRICITY_SPEC_ANIM_LOW = "Boy_Tesla_Finish_Low";
    private const string ELECTRICITY_SPEC_ANIM_MIDDLE = "Boy_Tesla_Finish_Middle";
    private const string ELECTRICITY_SPEC_ANIM_HIGH = "Boy_Tesla_Finish_High";

    private HashSet<ElectricityAnimationBordersData> animationBorders = new HashSet<ElectricityAnimationBordersData>();

    public void Init()
    {
        foreach (string[] data in TagRepository.Instance.TagById(ELECTRICITY_ANIMATION_DATA).tags.Select(tag => tag.Split(',')))
        {
            AddToBorders(data);
        }
    }

    /// <summary>
    /// A row is a first field followed by three numbers. They are parsed with invariant culture, so
    /// a dot is the decimal separator whatever the device locale. A row with fewer than four fields
    /// throws.
    /// </summary>
    private void AddToBorders(string[] data)
    {
        animationBorders.Add(new ElectricityAnimationBordersData(
            data[0],
            double.Parse(data[1], CultureInfo.InvariantCulture),
            double.Parse(data[2], CultureInfo.InvariantCulture),
            double.Parse(data[3], CultureInfo.InvariantCulture)));
    }

    public void Play(double sensorValue, BoyAnimations boyAnimations)
    {
        boyAnimations.Play(GetAnimation(sensorValue));
    }

    /// <summary>
    /// The sign is dropped, so -3 and 3 choose the same animation. Upper bounds are inclusive. With
    /// Low 1, Middle 5, High 10, a reading of -3 gives 3, which fails &lt;= 1 and passes &lt;= 5,
    /// so the low animation is returned.
    /// </summary>
    private string GetAnimation(double sensorValue)
    {
        double absoluteVal = Math.Abs(sensorValue);

        string id = TaskManager.taskManager.CurrentTaskId;
        ElectricityAnimationBordersData borders = MeasureAnimationTools.GetBordersData(animationBorders, id, ELECTRICITY_BORDERS_DEFAULT);

        if (absoluteVal <= borders.Low)
        {
            return ELECTRICITY_SPEC_ANIM_ZERO;
        }
        else if (absoluteVal <= borders.Middle)
        {
            return ELECTRICITY_SPEC_ANIM_LOW;
        }
        else if (absoluteVal <= borders.High)
        {
            return ELECTRICITY_SPEC_ANIM_MIDDLE;
        }
        else
            return ELECTRICITY_SPEC_ANIM_HIGH;
    }
}
