/*
 * Popup window with a title field and one legend entry per graph renderer, keyed by renderer id.
 * The IRendererLegendUpdater methods add, recolor and remove entries by id, and each change
 * refreshes the elements view. Init resets the title and drops every entry.
 */
using CL.UI.UIMechanics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class LegendWindow : MonoBehaviour, IRendererLegendUpdater {

        [SerializeField]
        private TMP_InputField titleInputField;
        [SerializeField]
        private GraphLegendElementsView legendElementsView;
        [SerializeField]
        private ButtonInteractionWatcher buttonInteractionWatcher;
        [SerializeField]
        private PopupWindow popupWindow;

        private const string EMPTY_TITLE = "";

        private bool isInited = false;

        private void Awake() {
            // If Init already ran before Awake, isInited is set, so a title given earlier is not
            // overwritten with the empty one.
            if (!isInited) {
                Init(EMPTY_TITLE);
            }
            // Clicks on the watched button are passed to the popup's UpdateStateOfWindow.
            buttonInteractionWatcher.InitClickAction(UpdateStateOfWindow);
        }

        private void UpdateStateOfWindow() {
            popupWindow.UpdateStateOfWindow();
        }

        public void TurnOffWindow() {
            popupWindow.TurnOffWindow();
        }

        public void Init(string title) {
            titleInputField.text = title;
            isInited = true;
            legendElementsView.Init();
            // A fresh list drops all earlier legend entries.
            legendElementsView.DataElements = new System.Collections.Generic.List<LegendElementData>();
        }

        public string GetTitle() {
            return titleInputField.text;
        }

        public void SetStateOfInputFieldInteractivity(bool state) {
            titleInputField.interactable = state;
        }

        public void UpdateColorOfRenderer(Color color, string id) {
            int indexOfLegendElement = legendElementsView.DataElements.FindIndex((LegendElementData data) => {
                return data.Id == id;
            });
            // An unknown id is ignored; a found data index is used to index ViewElements, so view
            // elements must follow the order of the data list.
            if (indexOfLegendElement != -1) {
                legendElementsView.ViewElements[indexOfLegendElement].UpdateColor(color);
            }
        }

        public void AddNewRendererLegend(Color color, string id, string name) {
            // Duplicate ids are not checked, and id lookups then find only the first match.
            legendElementsView.DataElements.Add(new LegendElementData(color, id, name));
            legendElementsView.UpdateView();
        }

        public void RemoveRendererLegend(string id) {
            int indexOfLegendElement = legendElementsView.DataElements.FindIndex((LegendElementData data) => {
                return data.Id == id;
            });
            if (indexOfLegendElement != -1) {
                // Removing an unknown id does nothing and skips the refresh.
                legendElementsView.DataElements.RemoveAt(indexOfLegendElement);
                legendElementsView.UpdateView();
            }
        }
    }
}
