/*
 * Switches a marker between its complete and uncomplete look, hides both looks, or hides the whole
 * marker object.
 */
using UnityEngine;

public class QuestPracticePlayerMarker : MonoBehaviour
{
	[SerializeField]
	private GameObject complete;

	[SerializeField]
	private GameObject unComplete;

	public void ShowComplete(bool show)
	{
		complete.SetActive(show);
		unComplete.SetActive(!show);
	}

	public void ShowMarker(bool show)
	{
		base.gameObject.SetActive(show);
	}

	public void HideAll()
	{
		complete.SetActive(false);
		unComplete.SetActive(false);
	}
}
