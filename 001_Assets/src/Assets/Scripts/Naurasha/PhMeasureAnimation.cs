/*
 * Picks one of five lemonade reaction animations for a pH reading. Init parses comma-separated
 * tags into border records, each with five numbers. The comparison uses the borders chosen for the
 * current task, and the animation name is passed to BoyAnimations. Init must run before Play.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Assets.Scripts.Naurasha
{
    public class PhMeasureAnimation : IMeasureAnimation
    {
        private HashSet<PhAnimationBordersData> animationBorders = new HashSet<PhAnimationBordersData>();

        private const string PH_ANIMATION_DATA = "PhAnimationData";
        private const string PH_BORDERS_DEFAULT = "Ph_Borders_Default";

        private const string PH_LEMONADE_SPEC_ANIM_INCORRECT = "Boy_get_lemonade_incorrect";
        private const string PH_LEMONADE_SPEC_ANIM_VERY_SOUR = "Boy_get_lemonade_very_sour";
        private const string PH_LEMONADE_SPEC_ANIM_SOUR = "Boy_get_lemonade_sour";
        private const string PH_LEMONADE_SPEC_ANIM_NOT_GOOD = "Boy_get_lemonade_not_good";
        private const string PH_LEMONADE_SPEC_ANIM_GOOD = "Boy_get_lemonade_good";

        public void Init()
        {
            string[][] splittedData = TagRepository.Instance.TagById(PH_ANIMATION_DATA).tags.Select(tag => tag.Split(',')).ToArray();            
            foreach (var splittedTag in splittedData)
            {
                AddToBorders(splittedTag);
            }
        }

        /// <summary>
        /// Needs at least six comma-separated parts per tag: a text key and five numbers parsed
        /// with invariant culture.
        /// </summary>
        private void AddToBorders(string[] data)
        {
            animationBorders.Add(new PhAnimationBordersData(
                    data[0],
                    double.Parse(data[1], CultureInfo.InvariantCulture),
                    double.Parse(data[2], CultureInfo.InvariantCulture),
                    double.Parse(data[3], CultureInfo.InvariantCulture),
                    double.Parse(data[4], CultureInfo.InvariantCulture),
                    double.Parse(data[5], CultureInfo.InvariantCulture)
                ));
        }

        public void Play(double sensorValue, BoyAnimations boyAnimations)
        {
            boyAnimations.Play(GetAnimation(sensorValue));
        }

        /// <summary>
        /// Readings at or below Lowest, or above Highest, count as incorrect; the others fall into
        /// inclusive bands. With Lowest 0, Low 3, Middle 4, High 5 and Highest 14: 0 is incorrect,
        /// 3.5 is sour, 5 is not good, 10 is good and 14.5 is incorrect.
        /// </summary>
        private string GetAnimation(double sensorValue)
        {
            string currentTaskId = TaskManager.taskManager.CurrentTaskId;
            var bordersData = MeasureAnimationTools.GetBordersData(animationBorders, currentTaskId, PH_BORDERS_DEFAULT);

            if(sensorValue <= bordersData.Lowest || sensorValue > bordersData.Highest)
            {
                return PH_LEMONADE_SPEC_ANIM_INCORRECT;
            }
            else if (sensorValue <= bordersData.Low)
            {
                return PH_LEMONADE_SPEC_ANIM_VERY_SOUR;
            }
            else if (sensorValue <= bordersData.Middle)
            {
                return PH_LEMONADE_SPEC_ANIM_SOUR;
            }
            else if(sensorValue <= bordersData.High)
            {
                return PH_LEMONADE_SPEC_ANIM_NOT_GOOD;
            }
            else
            {
                return PH_LEMONADE_SPEC_ANIM_GOOD;
            }
        }
    }
}
