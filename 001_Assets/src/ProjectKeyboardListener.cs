/*
 * On Escape invokes the exit button's click handlers as if it were pressed and reports the key as
 * handled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ProjectKeyboardListener : KeyboardListener
{
	public Button exitButton;

	public override void HandleKeyboard(out bool actionDone)
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			exitButton.onClick.Invoke();
			actionDone = true;
		}
		else
		{
			actionDone = false;
		}
	}
}
