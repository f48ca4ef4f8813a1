/*
 * Maps a sound-level reading to one of four boy animations. Borders come from comma-separated tags
 * parsed in Init and are chosen for the current task. The animation name is passed to
 * BoyAnimations, and Init must run before Play.
 */
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace Assets.Scripts.Naurasha
{
    public class SoundMeasureAnimation : IMeasureAnimation
    {
        private HashSet<SoundAnimationBordersData> animationBorders = new HashSet<SoundAnimationBordersData>();

        private const string SOUND_ANIMATION_DATA = "SoundAnimationData";
        private const string SOUND_BORDERS_DEFAULT = "Sound_Borders_Default";

        private const string SOUND_SPEC_ANIM = "Boy_Sound_Finish";
        private const string SOUND_SPEC_ANIM_QUIET = "Boy_ears_head_long";
        private const string SOUND_SPEC_ANIM_MID = "Boy_ears_head";
        private const string SOUND_SPEC_ANIM_LOUD = "Boy_ears_closed";

        public void Init()
        {
            string[][] splittedData = TagRepository.Instance.TagById(SOUND_ANIMATION_DATA).tags.Select(tag => tag.Split(',')).ToArray();
            foreach (var splittedTag in splittedData)
            {
                AddToBorders(splittedTag);
            }
        }

        /// <summary>
        /// Each tag needs a text key and three numbers, parsed with invariant culture.
        /// </summary>
        private void AddToBorders(string[] data)
        {
            animationBorders.Add(new SoundAnimationBordersData(
                    data[0],
                    double.Parse(data[1], CultureInfo.InvariantCulture),
                    double.Parse(data[2], CultureInfo.InvariantCulture),
                    double.Parse(data[3], CultureInfo.InvariantCulture)
                ));
        }

        public void Play(double sensorValue, BoyAnimations boyAnimations)
        {
            boyAnimations.Play(GetAnimation(sensorValue));
        }

        /// <summary>
        /// The raw value is compared, not its absolute value. Each border is inclusive: with Low
        /// 30, Middle 60 and High 90, 30 gives the finish animation, 45 the long ears-on-head one,
        /// 90 the ears-on-head one and 91 closed ears.
        /// </summary>
        private string GetAnimation(double sensorValue)
        {
            string currentTaskId = TaskManager.taskManager.CurrentTaskId;
            var bordersData = MeasureAnimationTools.GetBordersData(animationBorders, currentTaskId, SOUND_BORDERS_DEFAULT);

            if (sensorValue <= bordersData.Low)
            {
                return SOUND_SPEC_ANIM;
            }
            else if (sensorValue <= bordersData.Middle)
            {
                return SOUND_SPEC_ANIM_QUIET;
            }
            else if (sensorValue <= bordersData.High)
            {
                return SOUND_SPEC_ANIM_MID;
            }
            else
            {
                return SOUND_SPEC_ANIM_LOUD;
            }
        }
    }
}
