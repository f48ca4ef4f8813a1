/*
 * Shows and hides groups of objects in a cell settings window. It keeps one current list of
 * editor-only objects, which points at either the default-state list or the selecting-state list.
 * The two Switch...State methods repoint that list and flip the objects of both lists, while
 * SwitchEditModeObjects toggles whichever list is current. Pupil-editing objects are set
 * separately, from the edit mode and the cell's pupil-editing flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class CellSettingsWindowController : MonoBehaviour
    {
        [SerializeField] private List<GameObject> onlyEditorObjectsDefaultState;
        [SerializeField] private List<GameObject> onlyEditorObjectsSelectingState;
        [SerializeField] private List<GameObject> pupilEditingObjects;

        /// <summary>
        /// This field refers to one of the two serialized lists. It is assigned only by
        /// UpdateEditorObjectState and the two state switches, so one of them must run before
        /// SwitchEditModeObjects.
        /// </summary>
        private List<GameObject> onlyEditorObjects;

        public void UpdateEditorObjectState()
        {
            onlyEditorObjects = onlyEditorObjectsDefaultState;
        }

        public void ChoseNewCell(CustomRowElementGUI cell, bool editMode)
        {
            gameObject.SetActive(true);
            cell.TurnOffCellInteractionWatcher();
            SwitchPupilEditObjects(editMode, cell.IsPupilEditing());
        }

        public void OnCellTextModeSwitched(bool editMode, bool isPupilEditing)
        {
            SwitchPupilEditObjects(editMode, isPupilEditing);
        }

        public void SwitchEditModeObjects(bool editMode)
        {
            foreach (GameObject obj in onlyEditorObjects)
            {
                obj.SetActive(editMode);
            }

            // Leaving edit mode also hides the selecting-state objects, even when the default list
            // is the current one.
            if (!editMode)
            {
                foreach (GameObject obj in onlyEditorObjectsSelectingState)
                {
                    obj.SetActive(false);
                }
            }
        }

        private void SwitchPupilEditObjects(bool editMode, bool isPupilEditing)
        {
            foreach (GameObject obj in pupilEditingObjects)
            {
                // An object is active when exactly one flag is true: edit mode without pupil
                // editing, or pupil editing outside edit mode.
                obj.SetActive((editMode && !isPupilEditing) || (!editMode && isPupilEditing));
            }
        }

        public void SwitchSettingsToDefaultState()
        {
            onlyEditorObjects = onlyEditorObjectsDefaultState;
            SetNewListOfButtonsToSettings(onlyEditorObjectsSelectingState, onlyEditorObjectsDefaultState);
        }

        public void SwitchSettingsToSelectingState()
        {
            onlyEditorObjects = onlyEditorObjectsSelectingState;
            SetNewListOfButtonsToSettings(onlyEditorObjectsDefaultState, onlyEditorObjectsSelectingState);

        }
        private void SetNewListOfButtonsToSettings(List<GameObject> buttonsToSleep, List<GameObject> buttonsToWake)
        {
            SetStateToButtonsFromList(buttonsToSleep, false);
            SetStateToButtonsFromList(buttonsToWake, true);
        }

        private void SetStateToButtonsFromList(List<GameObject> buttons, bool state)
        {
            foreach (GameObject button in buttons)
            {
                button.SetActive(state);
            }
        }
    }   
}
