/*
 * Keeps a single disk-only flag saying whether the user works in the editor scene, stored as a
 * JSON key/value pair through SettingsController. The component is active only in the editor
 * build, waits on a CustomWaitForBoolean before running the base start, and after parsing makes
 * every active scene controller refresh its data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public class SettingsEditorScenes : OnlyHddSavable {
	private const string EDITOR_SCENE_ACTIVE = "WorkingInEditorScene";

	public KeyValuePair<string, bool> WorkingInEditorScene { get; private set; } =
		new KeyValuePair<string, bool>(EDITOR_SCENE_ACTIVE, false);
	
	public override string SavableObject => 
		JsonConvert.SerializeObject(WorkingInEditorScene);

	private void Awake() {
		// Unity still runs Awake on a disabled component but skips Start, so outside the editor
		// build the wait and base start never run.
		enabled = VersionController.Instance.EditorVersion;
	}

	protected override void Start() {
		StartCoroutine(WaitGameSettingsAndInit());
	}

	private IEnumerator WaitGameSettingsAndInit() {
		yield return new CustomWaitForBoolean(() => SettingsController.GameSettings == null,
			() => { 
				base.Start();
			}
		);
	}

	public override void ParseSavableObject() {
		try {
			// Takes the first stored string that contains the key. Any failure, including no
			// matching entry, falls through to the default of false.
			WorkingInEditorScene = JsonConvert.DeserializeObject<KeyValuePair<string, bool>>(
				SettingsController.Instance.OnlyHddObjectsAfterParse.Find(
					(str) => str.Contains(EDITOR_SCENE_ACTIVE)));
		}
		catch (Exception) {
			WorkingInEditorScene = new KeyValuePair<string, bool>(EDITOR_SCENE_ACTIVE, false);
		}

		foreach (var controller in SceneControllersContainer.Instance.controllers.Values
			.Where(controller => controller.gameObject.activeSelf)) {
			controller.SetActualSceneData();
		}
	}

	public void WorkingWithEditorScene(bool editor) {
		WorkingInEditorScene = new KeyValuePair<string, bool>(EDITOR_SCENE_ACTIVE, editor);
		// Saves all settings right away, so the flag persists as soon as it changes.
		SettingsController.Instance.Save();
	}
}
