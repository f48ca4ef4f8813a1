/*
 * Relays toggle clicks to SettingsPanel through a one-shot wasClicked flag. Click sets the flag
 * and forwards the change, and each ToggleType handler acts only if the flag is set, then clears
 * it so a click is used once. The three measure handlers first overwrite the flag through
 * CheckCurrentLesson, so they act only after FilterClick was called and while the current lesson
 * id is 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Naurasha
{
    public class ToggleBroadCast : MonoBehaviour
    {
        private bool wasClicked;
        private bool filterClick;

        public bool click
        {
            get { return wasClicked; }
            set { wasClicked = value; }
        }
        public void FilterClick()
        {
            filterClick = true;
        }
        /// <summary>
        /// The bool argument is ignored; the call only clears a pending click.
        /// </summary>
        public void Cast(bool b)
        {
            if (wasClicked == true)
            {
                wasClicked = false;
            }
        }

        public void Click()
        {
            SpeechCashe.speechCashe.Stop();
            Toggle _toggle = gameObject.GetComponent<Toggle>();

            wasClicked = true;
            SettingsPanel.settingsPanel.ChangeTask(gameObject, _toggle.isOn);
        }

        /// <summary>
        /// Unlike the measure handlers, this depends only on a prior Click.
        /// </summary>
        public void ToggleTypeInfo()
        {
            if (wasClicked == false)
            {
                return;
            }
            wasClicked = false;
            var typeToggle = gameObject.GetComponent<Toggle>();
            SettingsPanel.settingsPanel.ToggleTypeInfo(typeToggle.isOn);
            SettingsPanel.settingsPanel.IsFreeFormSelected = true;
        }
        public void ToggleTypeMeasure()
        {
            // For example, with lesson id 3 the flag becomes false here and the method returns
            // even right after Click. With id 0 and filterClick set, it proceeds and then clears
            // filterClick.
            CheckCurrentLesson(SettingsPanel.settingsPanel._currentLessonId);
            if (wasClicked == false)
            {
                return;
            }
            wasClicked = false;
            var typeToggle = gameObject.GetComponent<Toggle>();
            SettingsPanel.settingsPanel.ToggleTypeMeasure(typeToggle.isOn);
            SettingsPanel.settingsPanel.IsFreeFormSelected = true;
            filterClick = false;
        }
        public void ToggleTypeCompareMeasure()
        {
            CheckCurrentLesson(SettingsPanel.settingsPanel._currentLessonId);
            if (wasClicked == false)
            {
                return;
            }
            wasClicked = false;
            var typeToggle = gameObject.GetComponent<Toggle>();
            SettingsPanel.settingsPanel.ToggleTypeCompareMeasure(typeToggle.isOn);
            SettingsPanel.settingsPanel.IsFreeFormSelected = true;
            filterClick = false;
        }
        public void ToggleTypePlayMeasure()
        {
            CheckCurrentLesson(SettingsPanel.settingsPanel._currentLessonId);
            if (wasClicked == false)
            {
                return;
            }
            wasClicked = false;
            var typeToggle = gameObject.GetComponent<Toggle>();
            SettingsPanel.settingsPanel.ToggleTypePlayMeasure(typeToggle.isOn);
            SettingsPanel.settingsPanel.IsFreeFormSelected = true;
            filterClick = false;
        }

        /// <summary>
        /// filterClick is not cleared here; only a measure handler that gets past the check resets
        /// it.
        /// </summary>
        private void CheckCurrentLesson(int lesson)
        {
            if (lesson == 0 && filterClick == true)
            {
                wasClicked = true;
                return;
            }
            else
            {
                wasClicked = false;
            }
        }
    }
}
