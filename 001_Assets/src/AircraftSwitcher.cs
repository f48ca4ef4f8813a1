/*
 * Keeps one scene-wide switcher over a list of craft and treats whichever craft object is active
 * as the current one. On start it activates the first craft whose id appears in the saved craft
 * list. One second later it enables that craft's animators and effect objects. The launch control
 * then sets and reads the "StartCraft" flag on the current craft's first animator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AircraftSwitcher : MonoBehaviour
{
	[SerializeField] private List<CraftData> craftsList;

	private Action startBaloon;

	public bool ShowCraft => craftsList.Exists(craft => craft.gameObject.activeSelf);
	public CraftData CurrentCraft => craftsList.Find(craft => craft.gameObject.activeSelf);

	public static AircraftSwitcher aircraftSwitcher { get; private set; }

	/// <summary>
	/// A newer instance replaces the stored one and destroys the older component, so the static
	/// points at the last one awakened.
	/// </summary>
	private void Awake()
	{
		if (aircraftSwitcher != null)
			Destroy(aircraftSwitcher);

		aircraftSwitcher = this;
	}

	public void StartCraft()
	{
		if (ShowCraft)
			CurrentCraft.craftAnimators[0].SetBool("StartCraft", true);
	}

	/// <summary>
	/// Reads the flag that StartCraft sets and the launch control's AnimatedGoToMap clears; it
	/// needs an active craft.
	/// </summary>
	public bool IsPlaying => CurrentCraft.craftAnimators[0].GetBool("StartCraft");

	void Start()
	{
		if (craftsList.Any(craft => SaveController.Instance.GetGameDataFromSave.crafts.Contains(craft.id)))
		{
			craftsList.Find(craft => SaveController.Instance.GetGameDataFromSave.crafts.Contains(craft.id)).gameObject.SetActive(true);
			Invoke(nameof(StartEngineCraft), 1);
		}
	}

	private void StartEngineCraft()
	{
		var activeCraft = craftsList.Find(craft => craft.gameObject.activeSelf);

		foreach (var engine in activeCraft.craftAnimators)
		{
			engine.enabled = true;
		}

		foreach (var engineEffect in activeCraft.craftEffects)
		{
			engineEffect.SetActive(true);
		}
	}

	public void NextCraft()
	{

	}

	public void PrevCraft()
	{
	}
}
