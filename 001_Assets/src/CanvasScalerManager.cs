/*
 * Sets the attached CanvasScaler's reference resolution to the display's current resolution on
 * Awake, and returns that resolution as integers.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasScalerManager : MonoBehaviour
{
	private void Awake()
	{
		base.GetComponent<CanvasScaler>().referenceResolution = new Vector2(Screen.currentResolution.width, Screen.currentResolution.height);
	}

	public static Vector2Int GetCurrentResolution()
	{
		return new Vector2Int(Screen.currentResolution.width, Screen.currentResolution.height);
	}
}
