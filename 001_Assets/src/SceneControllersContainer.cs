/*
 * Keeps one shared container of quest scene controllers and drives their downloads and data
 * selection. A second instance destroys itself unless PreloaderContent.outOfAccount is set, in
 * which case it replaces the first. Both bulk operations skip null, inactive and daily scenes.
 */
using System.Linq;
using UnityEngine;

public class SceneControllersContainer : ControllersContainer<QuestSceneController>
{
	public static SceneControllersContainer Instance { get; private set; }

	private void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
		}
		else
		{
			if (!PreloaderContent.outOfAccount)
			{
				Destroy(this.gameObject);
				return;
			}

			// The newer container takes over and registers its controllers below.
			Instance = this;
		}

		SetControllers();
	}

	/// <summary>
	/// Reruns the same setup when it is needed outside Unity's own Awake call.
	/// </summary>
	public void ManualAwake()
	{
		Awake();
	}

	public override void DownloadControllers()
	{
		QuestSceneController[] sceneControllers = controllers.Values
			.Where(scene => scene != null && 
			                VersionController.Instance.IsComponentActive(scene) && !scene.daily)
			.ToArray();
		
		foreach (var scene in sceneControllers)
		{
			ContentVersionController.Instance.DownloadPersistable(scene);
		}
		
		// Editor scenes are requested only in editor versions, after the main download has been
		// requested for every selected scene.
		if (VersionController.Instance.EditorVersion)
		{
			foreach (var scene in sceneControllers)
			{
				scene.DownLoadEditorScene();
			}
		}
	}

	/// <summary>
	/// Call after the editor setting changes so each scene's delegate points at the matching data.
	/// </summary>
	public void UpdateActualSceneData()
	{
		QuestSceneController[] sceneControllers = controllers.Values
			.Where(scene => scene != null && 
			                VersionController.Instance.IsComponentActive(scene) && !scene.daily)
			.ToArray();

		foreach (var scene in sceneControllers)
		{
			scene.SetActualSceneData();
		}
	}

	/// <summary>
	/// State is whatever SetQuestState last computed for the controller of QuestController's
	/// current scene.
	/// </summary>
	public QuestSceneState CurrentSceneState =>
		CurrentController(QuestController.Instance.CurrentScene).State;
}
