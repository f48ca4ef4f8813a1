/*
 * Toggles a serialized hint GameObject on or off and records the state in isShown; Switch picks
 * Show or Hide from a flag.
 */
using UnityEngine;

public class Switchable : MonoBehaviour, ISwitch
{
	[SerializeField]
	protected GameObject hint;

	protected bool isShown;

	public virtual void Show()
	{
		hint.SetActive(true);
		isShown = true;
	}
	public virtual void Hide()
	{
		hint.SetActive(false);
		isShown = false;
	}
	public virtual void Switch(bool on)
	{
		if(on)
		{
			Show();
		} else
		{
			Hide();
		}
	}
}
