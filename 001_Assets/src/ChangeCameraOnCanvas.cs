/*
 * Points this Canvas's worldCamera at the first enabled camera found, rechecking on enable and
 * after each scene load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ChangeCameraOnCanvas : MonoBehaviour
{
	private void Awake()
	{
		// Removed again in OnDestroy so that the static sceneLoaded event keeps no handler for a
		// destroyed object.
		SceneManager.sceneLoaded += this.OnSceneLoaded;
	}

	private void OnEnable()
	{
		this.FindCamera();
	}

	private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		this.FindCamera();
	}

	private void FindCamera()
	{
		Camera[] cameras = FindObjectsOfType<Camera>();
		for (int i = 0; i < cameras.Length; i++)
		{
			if (cameras[i].enabled)
			{
				base.GetComponent<Canvas>().worldCamera = cameras[i];
				break;
			}
		}
	}

	private void OnDestroy()
	{
		SceneManager.sceneLoaded -= this.OnSceneLoaded;
	}
}
