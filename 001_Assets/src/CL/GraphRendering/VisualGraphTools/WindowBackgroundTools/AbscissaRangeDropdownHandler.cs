/*
 * Turns the selected dropdown entry into a time-window length in milliseconds by reading the
 * parallel msOptions list at the dropdown's index, where -1 marks accumulative mode and -2 marks a
 * custom range. Every chosen length goes out through one replaceable callback. Picking the custom
 * entry only shows the custom range setter; the length is sent once a positive number of seconds
 * is entered there. Data updates arrive through OnRangeChosenFromData, or through
 * SetAbscissaLengthSilently, which does not notify the dropdown.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CL;
using TMPro;
using UnityEngine;

namespace CL.GraphRendering.VisualGraphTools.WindowBackgroundTools
{
    public class AbscissaRangeDropdownHandler : MonoBehaviour
    {
        [SerializeField]
        private TMP_Dropdown dropdown;

        [SerializeField]
        private List<int> msOptions;

        [SerializeField]
        private GameObject customRangeSetter;

        private Action<int> onRangeChosen = _ => { };

        /// <summary>
        /// Item1 tells whether a custom length has been stored, and Item2 holds that length in
        /// milliseconds.
        /// </summary>
        private (bool, int) currentCustomRangeMS = (false, 0);
        
        private const int CUMULATIVE_DROPDOWN_VALUE = -1;
        private const int CUSTOM_DROPDOWN_VALUE = -2;
        private const int ACCUMULATIVE_RANGE_MS = 10000;
        private const string CHOOSE_CORRECT_RANGE_LABEL = "newcl_label_1477";

        /// <summary>
        /// msOptions is indexed by the dropdown's value, so it needs an entry for every dropdown
        /// option.
        /// </summary>
        public bool IsAccumulativeModeEnabled => msOptions[dropdown.value] == CUMULATIVE_DROPDOWN_VALUE;

        public bool IsCustomRangeEnabled => msOptions[dropdown.value] == CUSTOM_DROPDOWN_VALUE;

        public void InitOnRangeChosenAction(Action<int> OnRangeChosen) => onRangeChosen = OnRangeChosen;

        public void UnsubscribeFromOnRangeChosenAction() => onRangeChosen = _ => { };

        public int GetCurrentRange()
        {
            if (IsAccumulativeModeEnabled)
                return ACCUMULATIVE_RANGE_MS;
            if (IsCustomRangeEnabled)
            {
                if (currentCustomRangeMS.Item1)
                    return currentCustomRangeMS.Item2;
                Debug.LogError("Custom range is chosen, but not set");
                // Falls back to the accumulative length of 10000 ms when custom is selected but no
                // value has been entered yet.
                return ACCUMULATIVE_RANGE_MS;
            }
            return msOptions[dropdown.value];
        }

        public void OnRangeChosenFromData(int range)
        {
            dropdown.value = msOptions.IndexOf(range);
        }
        
        public void OnNewIndexInDropDownChosen(int index)
        {
            if (IsCustomRangeEnabled)
            {
                customRangeSetter.SetActive(true);
                return;
            }

            customRangeSetter.SetActive(false);
            onRangeChosen(msOptions[index]);
        }

        public void OnCustomRangeValueSet(string newValue)
        {
            if (int.TryParse(newValue, out int parsedSeconds) && parsedSeconds > 0)
            {
                // Entered text is seconds: for example "15" is stored and sent as 15000; zero,
                // negative and non-numeric input goes to the else branch.
                var parsedMS = parsedSeconds * 1000;
                currentCustomRangeMS = (true, parsedMS);
                onRangeChosen(parsedMS);
            }
            else
            {
                LoadingProgress.instance.RedProgramMessageShow(CHOOSE_CORRECT_RANGE_LABEL, null, 1);
                Debug.LogError($"Invalid value for custom abscissa range: {newValue}");
            }
        }

        public void TriggerAccumulativeRescaling()
        {
            onRangeChosen(CUMULATIVE_DROPDOWN_VALUE);
        }

        public void SetAbscissaLengthSilently(int timeWindow)
        {
            if (timeWindow == 0)
                return;

            // A length that matches an option selects it without firing the dropdown's change
            // event. Any other non-zero length, such as 45000 when it is absent from msOptions, is
            // kept as the custom range and the selection stays unchanged.
            var index = msOptions.IndexOf(timeWindow);
            if (index > - 1)
            {
                dropdown.SetValueWithoutNotify(index);
                return;
            }
            currentCustomRangeMS = (true, timeWindow);
        }
    }
}
