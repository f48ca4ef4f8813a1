/*
 * Maps a temperature reading to one of five boy animations, from very cold to very hot. Init
 * parses comma-separated tags into border records with four numbers each, and the borders used are
 * those chosen for the current task. The animation name is passed to BoyAnimations, and Init must
 * run before Play.
 */
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace Assets.Scripts.Naurasha
{
    public class TemperatureMeasureAnimation : IMeasureAnimation
    {
        private HashSet<TemperatureAnimationBordersData> animationBorders = new HashSet<TemperatureAnimationBordersData>();

        private const string TEMPERATURE_ANIMATION_DATA = "TemperatureAnimationData";
        private const string TEMPERATURE_BORDERS_DEFAULT = "Temperature_Borders_Default";

        private const string TEMPERATURE_SPEC_ANIM_VERY_COLD = "Boy_very_cold";
        private const string TEMPERATURE_SPEC_ANIM_COLD = "Boy_cold";
        private const string TEMPERATURE_SPEC_ANIM = "Boy_Temperature_Finish";
        private const string TEMPERATURE_SPEC_ANIM_HOT = "Boy_hot";
        private const string TEMPERATURE_SPEC_ANIM_VERY_HOT = "Boy_very_hot";

        public void Init()
        {
            string[][] splittedData = TagRepository.Instance.TagById(TEMPERATURE_ANIMATION_DATA).tags.Select(tag => tag.Split(',')).ToArray();
            foreach (var splittetTag in splittedData)
            {
                AddToBorders(splittetTag);
            }
        }

        /// <summary>
        /// Each tag needs a text key and four numbers, parsed with invariant culture.
        /// </summary>
        private void AddToBorders(string[] data)
        {
            animationBorders.Add(new TemperatureAnimationBordersData(
                    data[0],
                    double.Parse(data[1], CultureInfo.InvariantCulture),
                    double.Parse(data[2], CultureInfo.InvariantCulture),
                    double.Parse(data[3], CultureInfo.InvariantCulture),
                    double.Parse(data[4], CultureInfo.InvariantCulture)
                ));
        }

        public void Play(double sensorValue, BoyAnimations boyAnimations)
        {
            boyAnimations.Play(GetAnimation(sensorValue));
        }

        /// <summary>
        /// Bands are inclusive at their upper border. With Lowest -10, Low 10, High 30 and Highest
        /// 40: -10 is very cold, 5 is cold, 20 is normal, 35 is hot and 41 is very hot.
        /// </summary>
        private string GetAnimation(double sensorValue)
        {
            string currentTaskId = TaskManager.taskManager.CurrentTaskId;
            var bordersData = MeasureAnimationTools.GetBordersData(animationBorders, currentTaskId, TEMPERATURE_BORDERS_DEFAULT);

            if (sensorValue <= bordersData.Lowest)
            {
                return TEMPERATURE_SPEC_ANIM_VERY_COLD;
            }
            if (sensorValue <= bordersData.Low)
            {
                return TEMPERATURE_SPEC_ANIM_COLD;
            }
            else if (sensorValue <= bordersData.High)
            {
                return TEMPERATURE_SPEC_ANIM;
            }
            else if (sensorValue <= bordersData.Highest)
            {
                return TEMPERATURE_SPEC_ANIM_HOT;
            }
            else
            {
                return TEMPERATURE_SPEC_ANIM_VERY_HOT;
            }
        }
    }
}
