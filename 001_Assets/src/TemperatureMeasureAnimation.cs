/*
 * Chooses a boy animation for a temperature reading. Init parses comma-separated tag rows of a
 * first field and four numbers into a set of borders. Play looks up borders by the current task
 * id, passing a default row id as well, and maps the reading onto five animations from very cold
 * to very hot.
 */
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

public class TemperatureMeasureAnimation : IMeasureAnimation
{
    private const string TEMPERATURE_ANIMATION_DATA = "TemperatureAnimationData";

    private const string TEMPERATURE_BORDERS_DEFAULT = "Temperature_Borders_Default";

    private const string TEMPERATURE_SPEC_ANIM_VERY_COLD = "Boy_very_cold";

    private const string TEMPERATURE_SPEC_ANIM_COLD = "Boy_cold";

    private const string TEMPERATURE_SPEC_ANIM = "Boy_Temperature_Finish";

    private const string TEMPERATURE_SPEC_ANIM_HOT = "Boy_hot";

    private const string TEMPERATURE_SPEC_ANIM_VERY_HOT = "Boy_very_hot";

    private HashSet<TemperatureAnimationBordersData> animationBorders = new HashSet<TemperatureAnimationBordersData>();

    public void Init()
    {
        foreach (string[] data in TagRepository.Instance.TagById(TEMPERATURE_ANIMATION_DATA).tags.Select(tag => tag.Split(',')))
        {
            AddToBorders(data);
        }
    }

    /// <summary>
    /// Numbers are parsed with invariant culture, so a dot is the decimal separator. A row with
    /// fewer than five fields throws.
    /// </summary>
    private void AddToBorders(string[] data)
    {
        animationBorders.Add(new TemperatureAnimationBordersData(
            data[0],
            double.Parse(data[1], CultureInfo.InvariantCulture),
            double.Parse(data[2], CultureInfo.InvariantCulture),
            double.Parse(data[3], CultureInfo.InvariantCulture),
            double.Parse(data[4], CultureInfo.InvariantCulture)));
    }

    public void Play(double sensorValue, BoyAnimations boyAnimations)
    {
        boyAnimations.Play(GetAnimation(sensorValue));
    }

    /// <summary>
    /// Upper bounds are inclusive and checked from coldest upward. With Lowest 0, Low 15, High 30,
    /// Highest 40: a reading of -2 is very cold, 15 cold, 22 gives the finish animation, 35 hot and
    /// 41 very hot.
    /// </summary>
    private string GetAnimation(double sensorValue)
    {
        string id = TaskManager.taskManager.CurrentTaskId;
        TemperatureAnimationBordersData borders = MeasureAnimationTools.GetBordersData(animationBorders, id, TEMPERATURE_BORDERS_DEFAULT);

        if (sensorValue <= borders.Lowest)
        {
            return TEMPERATURE_SPEC_ANIM_VERY_COLD;
        }

        if (sensorValue <= borders.Low)
        {
            return TEMPERATURE_SPEC_ANIM_COLD;
        }
        else if (sensorValue <= borders.High)
        {
            return TEMPERATURE_SPEC_ANIM;
        }
        else if (sensorValue <= borders.Highest)
        {
            return TEMPERATURE_SPEC_ANIM_HOT;
        }
        else
            return TEMPERATURE_SPEC_ANIM_VERY_HOT;
    }
}
