/*
 * Drives the hangar doors and their lever, restoring the open state from the save on start and
 * toggling it on request. A toggle first moves the lever. The doors, the stored flag, the saved
 * value and the OnAngarChange listeners change only inside the callback handed to the lever's
 * AnimationCollectController.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AngarControl : MonoBehaviour
{
	[SerializeField]
	private List<Animator> door;
	[SerializeField]
	private Animator handle;

	public Action<bool> OnAngarChange;

	public bool openDoor = false;

	public static AngarControl Instance { get; private set; }

	void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
		}
		else
		{
			Destroy(this);
		}
	}

	void Start()
	{
		// The stored value is written with bool.ToString, so an open hangar reads back as "True";
		// any other value leaves the doors in their default closed state.
		var save = (string)SaveController.Instance.GetGameDataFromSave.environment["angarDoors"];
		if (!string.IsNullOrEmpty(save) && save == "True")
		{
			handle.Play("DefaultOpenLever");
			openDoor = true;
			handle.SetBool("Open", openDoor);
			foreach (var item in door)
			{
				item.Play("DefaultOpenStateDoor", -1);
				item.SetBool("Open", openDoor);
			}
		}
	}

	public void ManageAngarDoor()
	{
		// No toggle happens while the launch button's animation is part-way through.
		if (BaloonLaunchControl.Instance.IsAnimationPlayed)
			return;

		handle.SetBool("Open", !openDoor);

		handle.GetComponent<AnimationCollectController>().callback = () =>
		{
			foreach (var item in door)
			{
				item.SetBool("Open", !openDoor);
			}
			openDoor = !openDoor;
			SaveController.Instance.GetGameDataFromSave.environment["angarDoors"] = openDoor.ToString();

			OnAngarChange?.Invoke(openDoor);
		};
	}
}
