/*
 * Launches like the base class but, instead of loading a scene, clears the craft's start flag and
 * opens the level map.
 */
using Assets.Scripts.Baloon;
using UnityEngine;

public class ExpeditionLaunchControl : BaloonLaunchControl
{
	protected override void AnimatedGoToMap()
	{
		QuestGUI.Instance.Show(false);
		AircraftSwitcher.aircraftSwitcher.CurrentCraft.craftAnimators[0].SetBool(StartCraft, false);
		LevelMap.Instance.Show(true);
	}
}
