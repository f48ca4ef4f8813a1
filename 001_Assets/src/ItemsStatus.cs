/*
 * Keeps one randomly chosen artefact spawned. A coroutine repeatedly waits on a comparison between
 * QuestController's current scene and the remembered one. The wait's callback replaces the
 * previous artefact, and the remembered scene is then refreshed. The artefact is destroyed on
 * disable.
 */
using System.Collections;
using UnityEngine;

public class ItemsStatus : MonoBehaviour {
	public GameObject[] artefact;
	public Vector2[] coordinates;
	public float Time;

	private GameObject currentItem;
	private bool endScene;
	private string currentScene;

	private void Start()
	{
		currentScene = QuestController.Instance.CurrentScene;
		StartCoroutine( TimedItems());
	}


	private IEnumerator TimedItems()
	{
		while (true)
		{
		yield return new CustomWaitForBoolean(() => { return QuestController.Instance.CurrentScene == currentScene; }, ()=> {
			if (currentItem != null)
			{
				Destroy(currentItem);
			}

			// Range gives 0–999, so the index is 0–3, and artefact and coordinates need at least
			// four matching entries.
			var index = Random.Range(0, 1000) % 4;
			
			currentItem = Instantiate(artefact[index], new Vector3(coordinates[index].x, coordinates[index].y,0), Quaternion.identity);
		});
		currentScene = QuestController.Instance.CurrentScene;
		}
	}

	private void OnDisable()
	{
		Destroy(currentItem);
	}
}
