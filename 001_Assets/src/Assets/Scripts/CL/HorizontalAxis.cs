/*
 * Horizontal time axis. Before passing times to its value labels, it picks a display unit from the
 * last time in the sequence and writes the localized unit name into the units label. It then hands
 * the matching scale coefficient to HorizontalAxisValues. Its thickness sets the height of the
 * axis line.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;

namespace Assets.Scripts.CL
{
    public class HorizontalAxis : Axis
    {
        [SerializeField] private HorizontalAxisValues axisValues;
        protected override AxisValues baseAxisValues => axisValues;

        private const string T_S_LABEL = "newcl_label_1467";
        private const string T_MS_LABEL = "newcl_label_1664";
        private const string T_MCS_LABEL = "newcl_label_1665";

        public void SetAxisValuesFromArrays(float[] timesInMS, int amountOfLines, bool isWindowOnStart)
        {
            // Last() throws on an empty array, so timesInMS must hold at least one value here.
            float coefficient = CalculateTextFormat(timesInMS.Last());
            axisValues.SetAxisValuesFromArrays(timesInMS, amountOfLines, isWindowOnStart, coefficient);
        }

        public void SetAxisValuesAndPositions(List<long> timesMS, List<float> positions, bool isWindowOnStart)
        {
            // An empty list skips the unit choice, leaves the units label unchanged and passes -1
            // as the coefficient.
            float coefficient = timesMS.Count > 0 ? CalculateTextFormat(timesMS.Last()) : -1;
            axisValues.SetAxisValuesAndPositions(positions, timesMS, isWindowOnStart, coefficient);
        }

        /// <summary>
        /// Only the last time chooses the unit. For example, 2500 gives 0.001 with the seconds
        /// label, 500 gives 1 with the milliseconds label, and 0.5 gives 1000 with the microseconds
        /// label. Exactly 1000 falls into the milliseconds branch and exactly 1 into the
        /// microseconds branch.
        /// </summary>
        private float CalculateTextFormat(float lastTimeInMS)
        {
            float coefficient;
            // In Seconds
            if (lastTimeInMS > 1000)
            {
                coefficient = 1000f  * 0.000001f;
                SetUnitsTextS();
            }
            // In MiliSeconds
            else if (lastTimeInMS > 1)
            {
                coefficient = 1000f * 0.001f;
                SetUnitsTextMS();
            }
            // In MicroSeconds
            else
            {
                coefficient = 1000;
                SetUnitsTextMCS();
            }

            return coefficient;
        }

        private void SetUnitsTextS()
        {
            measurementUnits.text = LanguageControl.languagecontrol.GetbyIndex(T_S_LABEL);
        }

        private void SetUnitsTextMS()
        {
            measurementUnits.text = LanguageControl.languagecontrol.GetbyIndex(T_MS_LABEL);
        }

        private void SetUnitsTextMCS()
        {
            measurementUnits.text = LanguageControl.languagecontrol.GetbyIndex(T_MCS_LABEL);
        }

        protected override void SetThickness(float thicknessPercent)
        {
            // Only the height changes; the width is kept from the current sizeDelta.
            axisTransform.sizeDelta = new Vector2(axisTransform.sizeDelta.x, GetThicknessByPercent(thicknessPercent));
        }
    }
}
