/*
 * Debug window that saves and loads game data by file name and jumps to a quest stage. Picking an
 * entry in the file list stores it as _reference and fills the name field. Save and Load follow
 * that entry's internal or external kind only while the field still matches its name; otherwise
 * they use SaveManager's default calls. Callbacks update the status text, and a successful save
 * refreshes the list. Start fills the list and subscribes to stage changes, and OnDestroy
 * unsubscribes.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using System;

public class DebugSaveController : Window
{
	[SerializeField]
	private Text status;
	[SerializeField] 
	private InputField filenameField;
	[SerializeField] 
	private PrefabListView fileListView;
	[SerializeField]
	private Text inputFieldText;
	[SerializeField] 
	private Color internalColor;
	[SerializeField] 
	private Color externalColor;
	[FormerlySerializedAs("deadaultColor")] [SerializeField] 
	private Color defaultColor;

	[SerializeField] 
	private InputField stageField;
	[SerializeField] 
	private Text stageText;

	/// <summary>
	/// Holds the last picked entry and is null until SetFileName runs. It is never cleared, so it
	/// counts only while its name equals the field text.
	/// </summary>
	private FileChooseGui.SaveFileReference _reference;

	public void RestartGame()
	{
		QuestController.Instance.ClearQuests();
		QuestController.Instance.ChangeStage();
		Hide();
	}
	
	public void Save()
	{
		// SaveExternal is used only for a picked external entry whose name is unchanged; every
		// other case goes through SaveManager.Save.
		if (_reference != null && _reference.isExternal && _reference.IdWithoutExtension == filenameField.text)
		{
			SaveManager.Instance.SaveExternal(filenameField.text, SaveController.Instance.GetGameDataFromSave, OnSaveResult);
			return;
		}
		SaveManager.Instance.Save(filenameField.text, SaveController.Instance.GetGameDataFromSave, OnSaveResult);
	}

	private void OnSaveResult(bool res)
	{
		status.text = res ? "Успешно сохранено" : "Ошибка сохранения";
		if(res) SetUpFileView();
	}
	
	public void Load()
	{
		if (_reference != null && _reference.IdWithoutExtension == filenameField.text)
		{
			if (_reference.isExternal)
			{
				SaveManager.Instance.LoadExternal(filenameField.text, OnLoadResult);
			}
			else
			{
				SaveManager.Instance.LoadInternal(filenameField.text, OnLoadResult);
			}
		}
		else
		{
			SaveManager.Instance.Load(filenameField.text, OnLoadResult);
		}
	}

	private void OnLoadResult(GameData data)
	{
		if (data == null)
		{
			status.text = "Ошибка загрузки";
			return;
		}
		status.text = "Успешно загружено";
		// On success, quests are cleared and the window hides; the returned data is not applied
		// here.
		QuestController.Instance.ClearQuests();
		Hide();
	}
	
	public void SetUpFileView()
	{
		  // The list is rebuilt from the save folders on every call, with internal entries first
		  // and then external ones.
		  fileListView.DataElements = References.Cast<object>().ToList();
	}

	public List<FileChooseGui.SaveFileReference> References
	{
		get
		{
			List<FileChooseGui.SaveFileReference> references =
				SaveManager.Instance.InternalSaves.Select(name =>
					new FileChooseGui.SaveFileReference(name, false, SetFileName)).ToList();
			
			var externalReferences = SaveManager.Instance.ExternalSaves.Select(name =>
				new FileChooseGui.SaveFileReference(name, true, SetFileName)).ToList();
			
			references.AddRange(externalReferences);
			
			return references;
		}
	}
	
	public void SetFileName(FileChooseGui.SaveFileReference reference)
	{
		_reference = reference;
		filenameField.text = reference.IdWithoutExtension;
	}

	public void SetInputTextColor()
	{
		// The default color shows that the typed name differs from the picked entry, so Save and
		// Load will not use that entry.
		if (_reference == null || _reference.IdWithoutExtension != filenameField.text)
			inputFieldText.color = defaultColor;
		else
			inputFieldText.color = _reference.isExternal ? externalColor : internalColor;
	}

	private void Start()
	{
		SetUpFileView();
		OnStageChanged();
		QuestController.Instance.OnStageChanged += OnStageChanged;
	}

	private void OnDestroy()
	{
		QuestController.Instance.OnStageChanged -= OnStageChanged;
	}

	public void SetStage()
	{
		if (QuestLocation.Instance == null) return;
		// Convert.ToInt32 throws FormatException for text that is not an integer, such as an empty
		// field.
		QuestLocation.Instance.SetStage(Convert.ToInt32(stageField.text));
	}

	private void OnStageChanged()
	{
		if (SaveController.Instance.GameDataContainer != null)
		{
			stageText.text = QuestController.Instance.Stage.ToString();
		}
	}
}
