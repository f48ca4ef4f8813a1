/*
 * Reports a marking frequency chosen in a dropdown whose option labels are the integers
 * themselves, parsing the selected label on each change. The change listener is attached in
 * OnEnable and removed in OnDisable, so selections reach the callback only while the component is
 * enabled. Data sets the selection by matching label text.
 */
using System;
using TMPro;
using UnityEngine;

namespace CL.GraphRendering.VisualGraphTools.WindowBackgroundTools
{
    public class MarkingFrequencyDropdownHandler : MonoBehaviour
    {
        [SerializeField]
        private TMP_Dropdown dropdown;

        [SerializeField]
        private bool forAbscissa;

        private Action<int> onMarkingFrequencyUpdated = _ => { };


        public void ChangeDropdownInteractivity(bool active) => dropdown.interactable = active;

        public void InitMarkingFrequencyUpdatedAction(Action<int> OnMarkingFrequencyUpdated) =>
            onMarkingFrequencyUpdated = OnMarkingFrequencyUpdated;

        public void UnsubscribeFromMarkingFrequencyUpdatedAction() => onMarkingFrequencyUpdated = _ => { };

        private void OnEnable()
        {
            dropdown.onValueChanged.AddListener(OnNewIndexOnDropDownChosen);
        }

        private void OnDisable()
        {
            dropdown.onValueChanged.RemoveListener(OnNewIndexOnDropDownChosen);
        }

        public void OnMarkingFrequencyUpdatedFromData(int count)
        {
            string countAsString = count.ToString();
            // Matching is by exact text, so a count of 5 needs an option labelled "5"; a label
            // such as "05" would not match.
            int indexOfOption = dropdown.options.FindIndex(option => option.text == countAsString);
            if (indexOfOption > -1)
            {
                dropdown.value = indexOfOption;
                return;
            }

            // A count with no matching option throws instead of leaving the previous selection in
            // place.
            throw new Exception($"Marking frequency {countAsString} is not supported");
        }

        private void OnNewIndexOnDropDownChosen(int index)
        {
            TMP_Dropdown.OptionData chosenOption = dropdown.options[index];
            int chosenOptionValue = GetValueFromString(chosenOption.text);
            onMarkingFrequencyUpdated(chosenOptionValue);
        }

        public int GetCurrentValue()
        {
            TMP_Dropdown.OptionData chosenOption = dropdown.options[dropdown.value];
            return GetValueFromString(chosenOption.text);
        }

        int GetValueFromString(string parsedValue)
        {
            // Int32.Parse throws a FormatException for a non-numeric label, so every option text
            // must be a plain integer.
            return Int32.Parse(parsedValue);
        }
    }
}
