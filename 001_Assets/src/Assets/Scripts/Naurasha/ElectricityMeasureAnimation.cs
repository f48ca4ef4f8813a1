/*
 * Picks one of four boy reaction animations for an electricity reading. Init parses
 * comma-separated tags from the tag repository into border records. Play then compares the
 * reading's absolute value against the borders chosen for the current task and passes the
 * animation name to BoyAnimations. Init must run before Play.
 */
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System;


namespace Assets.Scripts.Naurasha
{
    public class ElectricityMeasureAnimation : IMeasureAnimation
    {
        private HashSet<ElectricityAnimationBordersData> animationBorders = new HashSet<ElectricityAnimationBordersData>();

        private const string ELECTRICITY_ANIMATION_DATA = "ElectricityAnimationData";
        private const string ELECTRICITY_BORDERS_DEFAULT = "Electricity_Borders_Default";

        private const string ELECTRICITY_SPEC_ANIM_ZERO = "Boy_Tesla_Finish_Zero";
        private const string ELECTRICITY_SPEC_ANIM_LOW = "Boy_Tesla_Finish_Low";
        private const string ELECTRICITY_SPEC_ANIM_MIDDLE = "Boy_Tesla_Finish_Middle";
        private const string ELECTRICITY_SPEC_ANIM_HIGH = "Boy_Tesla_Finish_High";

        public void Init()
        {
            // Each tag is split on commas. A tag with fewer than four parts makes AddToBorders
            // throw.
            string[][] splittedData = TagRepository.Instance.TagById(ELECTRICITY_ANIMATION_DATA).tags.Select(tag => tag.Split(',')).ToArray();
            foreach (var splittedTag in splittedData)
            {
                AddToBorders(splittedTag);
            }
        }

        /// <summary>
        /// The first field is kept as text, and the next three are parsed with invariant culture,
        /// so a dot is the decimal separator on every locale.
        /// </summary>
        private void AddToBorders(string[] data)
        {
            animationBorders.Add(new ElectricityAnimationBordersData(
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
        /// Only the size of the reading counts: with borders Low 0.1, Middle 1 and High 5, both 0.5
        /// and -0.5 give the low animation. Each border is inclusive, so exactly 0.1 gives the zero
        /// animation, and anything above High gives the high one.
        /// </summary>
        private string GetAnimation(double sensorValue)
        {
            double sensorValueModule = Math.Abs(sensorValue);

            string currentTaskId = TaskManager.taskManager.CurrentTaskId;
            var bordersData = MeasureAnimationTools.GetBordersData(animationBorders, currentTaskId, ELECTRICITY_BORDERS_DEFAULT);

            if (sensorValueModule <= bordersData.Low)
            {
                return ELECTRICITY_SPEC_ANIM_ZERO;
            }
            else if (sensorValueModule <= bordersData.Middle)
            {
                return ELECTRICITY_SPEC_ANIM_LOW;
            }
            else if (sensorValueModule <= bordersData.High)
            {
                return ELECTRICITY_SPEC_ANIM_MIDDLE;
            }
            else
            {
                return ELECTRICITY_SPEC_ANIM_HIGH;
            }
        }
    }
}
