/*
 * Chooses a boy animation for a sound reading. Init parses comma-separated tag rows of a first
 * field and three numbers into a set of borders. Play looks up borders by the current task id,
 * passing a default row id as well, and maps the signed reading onto four animations.
 */
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

public class SoundMeasureAnimation : IMeasureAnimation
{
    private const string SOUND_ANIMATION_DATA = "SoundAnimationData";

    private const string SOUND_BORDERS_DEFAULT = "Sound_Borders_Default";

    private const string SOUND_SPEC_ANIM = "Boy_Sound_Finish";

    private const string SOUND_SPEC_ANIM_QUIET = "Boy_ears_head_long";

    private const string SOUND_SPEC_ANIM_MID = "Boy_ears_head";

    private const string SOUND_SPEC_ANIM_LOUD = "Boy_ears_closed";

    private HashSet<SoundAnimationBordersData> animationBorders = new HashSet<SoundAnimationBordersData>();

    public void Init()
    {
        foreach (string[] data in TagRepository.Instance.TagById(SOUND_ANIMATION_DATA).tags.Select(tag => tag.Split(',')))
        {
            AddToBorders(data);
        }
    }

    /// <summary>
    /// Numbers use invariant culture, so a dot is the decimal separator. A row with fewer than four
    /// fields throws.
    /// </summary>
    private void AddToBorders(string[] data)
    {
        animationBorders.Add(new SoundAnimationBordersData(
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
    /// Upper bounds are inclusive. With Low 40, Middle 60, High 80: a reading of 40 gives the
    /// finish animation, 55 the quiet one, 80 the mid one and 81 the loud one.
    /// </summary>
    private string GetAnimation(double sensorValue)
    {
        string id = TaskManager.taskManager.CurrentTaskId;
        SoundAnimationBordersData borders = MeasureAnimationTools.GetBordersData(animationBorders, id, SOUND_BORDERS_DEFAULT);

        if (sensorValue <= borders.Low)
        {
            return SOUND_SPEC_ANIM;
        }

        if (sensorValue <= borders.Middle)
        {
            return SOUND_SPEC_ANIM_QUIET;
        }
        else if (sensorValue <= borders.High)
        {
            return SOUND_SPEC_ANIM_MID;
        }
        else
            return SOUND_SPEC_ANIM_LOUD;
    }
}
