/*
 * Shows its hint object whenever its Toggle is on, and HideAll turns off the toggle of every other
 * ToggleHint in the scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleHint : MonoBehaviour {
	[SerializeField] private GameObject hint;

	private Toggle _toggle;

	public static void HideAll(ToggleHint sender) {
		var objects = FindObjectsOfType<ToggleHint>();
		foreach (var toggle in objects) {
			if (toggle == sender) {
				Debug.Log("FOUND");
				continue;
			}

			toggle.Hide();
		}
	}

	public void Hide() {
		_toggle.isOn = false;
	}
	
	public void OnClick()
	{
		hint.SetActive(_toggle.isOn);
	}

	private void Awake() {
		_toggle = GetComponent<Toggle>();
	}
}
