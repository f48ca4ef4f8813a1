/*
 * An InputField that runs one optional action each time it is selected, before the base selection
 * logic. Setting a new action replaces the old one, and null clears it.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputFieldExtension : InputField
{
	private Action selectedAction;

	public void SetSelectedAction(Action newSelectedAction)
	{
		selectedAction = newSelectedAction;
	}

	public override void OnSelect(BaseEventData eventData)
	{
		selectedAction?.Invoke();
		base.OnSelect(eventData);
	}
}
