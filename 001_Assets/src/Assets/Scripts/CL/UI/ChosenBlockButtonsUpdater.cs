/*
 * Shows or hides groups of inspector-assigned GameObjects for a chosen block, depending on whether
 * the canvas is in edit mode.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Assets.Scripts.CL.UI
{
	public class ChosenBlockButtonsUpdater : MonoBehaviour
	{
		[SerializeField] protected List<GameObject> onlyEditorObjectsDefaultState;
		[SerializeField] protected List<GameObject> onlyEditorObjectsSelectingState;

		[SerializeField] protected List<GameObject> pupilEditingObjects;

		public void SwitchSettingsToDefaultState()
		{
			SetNewListOfButtonsToSettings(onlyEditorObjectsSelectingState, onlyEditorObjectsDefaultState);
		}

		public void SwitchPupilEditObjects(bool isPupilEditing)
		{
			var isEdit = CanvasCL.Mode.Resolve(ModeCheck.IsEdit);

			// The objects are shown when edit mode and pupil editing differ (editing but not a
			// pupil edit, or a pupil edit outside edit mode) and hidden when they match.
			SetStateToButtonsFromList(pupilEditingObjects, isEdit && !isPupilEditing || !isEdit & isPupilEditing);
		}

		
		protected void SetNewListOfButtonsToSettings(List<GameObject> buttonsToSleep, List<GameObject> buttonsToWake)
		{
			var isEdit = CanvasCL.Mode.Resolve(ModeCheck.IsEdit);

			SetStateToButtonsFromList(buttonsToSleep, false);
			// Woken objects are switched on only in edit mode, so outside it both lists end up
			// hidden.
			SetStateToButtonsFromList(buttonsToWake, isEdit);
		}

		protected void SetStateToButtonsFromList(List<GameObject> buttons, bool state)
		{
			foreach (var button in buttons)
			{
				button.SetActive(state);
			}
		}
	}
}
