/*
 * Shows and hides groups of serialized GameObjects as the chosen cell changes, using the lists and
 * SetStateToButtonsFromList inherited from ChosenBlockButtonsUpdater. ChooseNewCell picks the
 * visible set by canvas mode, and SwitchSettingsToNoCellChosenState reverses it. The pupil-editing
 * objects are hidden on every cell change until ChooseNewCellTextField switches them.
 */
namespace Assets.Scripts.CL.UI
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class ChosenCellButtonsUpdater : ChosenBlockButtonsUpdater
    {
        /// <summary>
        /// Objects shown only while no cell is chosen; they are hidden as soon as one is.
        /// </summary>
        [SerializeField]
        private List<GameObject> noCellChosenState;
        [SerializeField]
        private List<GameObject> onlyPlayState;

        public void ChooseNewCell()
        {
            gameObject.SetActive(true);
            TurnOffNoCellChosenState();

            // show content for new cell
            if (CanvasCL.Mode.Resolve(ModeCheck.IsEdit))
            {
                TurnOffOnlyPlayObjects();
                SwitchSettingsToDefaultState();
            }
            else
            {
                TurnOffAllOnlyEditorObjects();
                TurnOnOnlyPlayObjects();
            }

            TurnOffPupilsObjects();
        }

        public void ChooseNewCellTextField(bool isPupilEditing)
        {
            SwitchPupilEditObjects(isPupilEditing);
        }

        public void SwitchSettingsToSelectingState()
        {
            // Hands both editor lists to the base method, the default list first and the selecting
            // list second.
            SetNewListOfButtonsToSettings(onlyEditorObjectsDefaultState, onlyEditorObjectsSelectingState);
        }

        public void SwitchSettingsToNoCellChosenState()
        {
            TurnOffAllOnlyEditorObjects();
            TurnOffPupilsObjects();
            TurnOnNoCellChosenState();
        }

        private void TurnOnNoCellChosenState()
        {
            SetStateToButtonsFromList(noCellChosenState, true);
        }

        private void TurnOnOnlyPlayObjects()
        {
            SetStateToButtonsFromList(onlyPlayState, true);
        }

        private void TurnOffOnlyPlayObjects()
        {
            SetStateToButtonsFromList(onlyPlayState, false);
        }

        private void TurnOffNoCellChosenState()
        {
            SetStateToButtonsFromList(noCellChosenState, false);
        }

        private void TurnOffAllOnlyEditorObjects()
        {
            SetStateToButtonsFromList(onlyEditorObjectsDefaultState, false);
            SetStateToButtonsFromList(onlyEditorObjectsSelectingState, false);
        }

        private void TurnOffPupilsObjects()
        {
            SetStateToButtonsFromList(pupilEditingObjects, false);
        }
    }
}
