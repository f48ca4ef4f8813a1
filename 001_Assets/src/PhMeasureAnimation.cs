/*
 * Chooses a lemonade animation for a pH reading. Init parses comma-separated tag rows of a first
 * field and five numbers into a set of borders. Play looks up borders by the current task id,
 * passing a default row id as well, and sorts the signed reading into one of five animations.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Globalization;

public class PhMeasureAnimation : IMeasureAnimation
{
    private const string PH_ANIMATION_DATA = "PhAnimationData";

    private const string PH_BORDERS_DEFAULT = "Ph_Borders_Default";

    private const string PH_LEMONADE_SPEC_ANIM_INCORRECT = "Boy_get_lemonade_incorrect";
    private const string PH_LEMONADE_SPEC_ANIM_VERY_SOUR = "Boy_get_lemonade_very_sour";
    private const string PH_LEMONADE_SPEC_ANIM_SOUR = "Boy_get_lemonade_sour";
    private const string PH_LEMONADE_SPEC_ANIM_NOT_GOOD = "Boy_get_lemonade_not_good";
    private const string PH_LEMONADE_SPEC_ANIM_GOOD = "Boy_get_lemonade_good";

    private HashSet<PhAnimationBordersData> animationBorders = new HashSet<PhAnimationBordersData>();

    public void Init()
    {
        foreach (string[] data in TagRepository.Instance.TagById(PH_ANIMATION_DATA).tags.Select(tag => tag.Split(',')))
        {
            AddToBorders(data);
        }
    }

    /// <summary>
    /// Numbers are parsed with invariant culture, so a dot is the decimal separator whatever the
    /// locale. A row with fewer than six fields throws.
    /// </summary>
    private void AddToBorders(string[] data)
    {
        animationBorders.Add(new PhAnimationBordersData(
            data[0], 
            double.Parse(data[1], CultureInfo.InvariantCulture),
            double.Parse(data[2], CultureInfo.InvariantCulture),
            double.Parse(data[3], CultureInfo.InvariantCulture),
            double.Parse(data[4], CultureInfo.InvariantCulture),
            double.Parse(data[5], CultureInfo.InvariantCulture)));
    }

    public void Play(double sensorValue, BoyAnimations boyAnimations)
    {
        boyAnimations.Play(GetAnimation(sensorValue));
    }

    /// <summary>
    /// Readings at or below Lowest, or above Highest, are rejected first. The rest fall into bands
    /// with inclusive upper bounds. With Lowest 0, Low 3, Middle 4, High 5, Highest 14, a reading
    /// of 3.5 fails &lt;= 3 and passes &lt;= 4, giving the sour animation. A reading of 0 gives the
    /// incorrect one.
    /// </summary>
    private string GetAnimation(double sensorValue)
    {
        string id = TaskManager.taskManager.CurrentTaskId;
        PhAnimationBordersData borders = MeasureAnimationTools.GetBordersData(animationBorders, id, PH_BORDERS_DEFAULT);

        if (sensorValue <= borders.Lowest || sensorValue > borders.Highest)
        {
            return PH_LEMONADE_SPEC_ANIM_INCORRECT;
        }

        if (sensorValue <= borders.Low)
        {
            return PH_LEMONADE_SPEC_ANIM_VERY_SOUR;
        }
        else if (sensorValue <= borders.Middle)
        {
            return PH_LEMONADE_SPEC_ANIM_SOUR;
        }
        else if (sensorValue <= borders.High)
        {
            return PH_LEMONADE_SPEC_ANIM_NOT_GOOD;
        }
        else
            return PH_LEMONADE_SPEC_ANIM_GOOD;
    }
}
