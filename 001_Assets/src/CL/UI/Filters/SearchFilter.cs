/*
 * Search field that narrows a list of labelled items. An item is kept if its Label contains the
 * typed text, ignoring case. With an empty field the list is returned as is. It raises
 * OnEnterPressedOnField when editing ends with Return on non-empty text. Disabling it removes the
 * end-edit listener and clears the text.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CL;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CL.UI.Filters
{
    public class SearchFilter<T> : MonoBehaviour where T : IContainLabel
    {
        [SerializeField] private TMP_InputField inputField;

        /// <summary>
        /// Starts as a no-op, so it can be raised without any subscribers.
        /// </summary>
        public event Action OnEnterPressedOnField = ()=> { };

        /// <summary>
        /// Added on every enable and removed on disable, so only one listener is active at a time.
        /// </summary>
        private void OnEnable()
        {
            // onEndEdit also fires when focus is lost. The key check below separates a Return
            // press from a click elsewhere.
            inputField.onEndEdit.AddListener(CheckIfEditingEndByEnter);
        }

        private void CheckIfEditingEndByEnter(string inputString)
        {
            if (string.IsNullOrEmpty(inputString))
            {
                return;
            }

            // Raises the event only if Return went down in the frame where editing ended. A blank
            // field never raises it.
            if (Input.GetKeyDown(KeyCode.Return))
            {
                OnEnterPressedOnField();
            }
        }

        public List<T> GetDataFilteredBySearch(List<T> listOfDatas)
        {
            if (!string.IsNullOrEmpty(inputField.text))
            {
                return FilterData(listOfDatas);
            }

            // An empty field returns the same list instance, not a copy.
            return listOfDatas;
        }

        private List<T> FilterData(List<T> listOfDatas)
        {
            var filteredTags = new List<T>();

            foreach (var data in listOfDatas)
            {
                var label = data.Label;

                // Items with a null or empty label are always dropped. Example: "alg" matches
                // "Algebra" but not "Geometry".
                if (!string.IsNullOrEmpty(label) && label.Contains(inputField.text, StringComparison.OrdinalIgnoreCase))
                {
                    filteredTags.Add(data);
                }
            }

            return filteredTags;
        }

        public void Reset()
        {
            // Setting text this way notifies the field's value listeners. SilentReset clears the
            // field without notifying them.
            inputField.text = string.Empty;
        }

        public void SilentReset()
        {
            inputField.SetTextWithoutNotify(string.Empty);
        }

        public bool IsFieldEmpty() => string.IsNullOrEmpty(inputField.text);

        public void EnableField() => inputField.interactable = true;

        public void DisableField() => inputField.interactable = false;

        private void OnDisable()
        {
            inputField.onEndEdit.RemoveListener(CheckIfEditingEndByEnter);
            // Clearing on disable means the field is empty the next time it is shown.
            Reset();
        }

        private void OnDestroy()
        {
            inputField.onEndEdit.RemoveListener(CheckIfEditingEndByEnter);
        }
    }
}
