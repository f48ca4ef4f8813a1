/*
 * Base for search panels that filter through an input field. It opens and closes the search GUI
 * and the field, mirrors their state on two display toggles, and shows a not-found message when
 * the list is empty while the field is open. Subclasses implement Search and throttle it with
 * CooldownSearch, a 350 ms block. They also use WaitCoolDown, which waits that block out but
 * cancels earlier waiters, so only the latest search goes on. GetFolders merges folders that match
 * the text with folders looked up by id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public abstract class SearchContentController : MonoBehaviour
{
	[SerializeField]
	protected ListView foundContentView;

	[SerializeField]
	protected InputField filterInputField;

	[SerializeField]
	protected GameObject searchGUI;

	[SerializeField]
	protected GameObject nothingFound;

	[SerializeField]
	protected Toggle fieldOpenFakeToggle;

	[SerializeField]
	protected Toggle fieldClearFakeToggle;

	protected const int COOLDOWN_SEARCH = 350;

	/// <summary>
	/// True for 350 ms after a search starts; WaitCoolDown polls it.
	/// </summary>
	protected bool coolDownSearch;

	/// <summary>
	/// CancelTokenizeTasks replaces it after each cancel, so later waits start on a new source.
	/// </summary>
	protected CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

	/// <summary>
	/// True for null, empty or whitespace-only text, e.g. "   ".
	/// </summary>
	protected bool emptyInputField
	{
		get
		{
			if (!string.IsNullOrEmpty(filterInputField.text))
			{
				return filterInputField.text.ToCharArray().All(char.IsWhiteSpace);
			}
			return true;
		}
	}

	public bool SearchGUIShowed => searchGUI.activeSelf;

	public bool FilterFieldShowed => filterInputField.gameObject.activeSelf;

	/// <summary>
	/// True when the search GUI is shown but the field is closed and still holds non-blank text.
	/// </summary>
	public bool NeedOpenFilterField
	{
		get
		{
			if (SearchGUIShowed && !FilterFieldShowed)
			{
				return !emptyInputField;
			}
			return false;
		}
	}

	/// <summary>
	/// Starts as an empty delegate so invoking it needs no null check; the event below adds
	/// handlers to it and removes them.
	/// </summary>
	protected System.Action onFinishSearch = delegate
	{
	};

	public event System.Action OnFinishSearch
	{
		add
		{
			onFinishSearch += value;
		}
		remove
		{
			onFinishSearch -= value;
		}
	}

	public virtual void StartSearch()
	{
		ShowInputField();
	}

	public virtual void FinishSearch()
	{
		HideInputField();
		ClearFilterInputField();
		SetActiveNotFoundMessage(show: false);
	}

	public virtual void OnValueFilterFieldChanged()
	{
		// The clear toggle is on when the field is empty.
		FieldClearToggleIsOn(string.IsNullOrEmpty(filterInputField.text));
	}

	public virtual void ClearFilterInputField()
	{
		filterInputField.text = "";
	}

	public virtual void ShowSearchGUI()
	{
		SetActiveSearchGUI(show: true);
	}

	/// <summary>
	/// Closing the GUI while the field is open also ends the search, which clears the text and the
	/// not-found message.
	/// </summary>
	public virtual void HideSearchGUI()
	{
		if (SearchGUIShowed)
		{
			SetActiveSearchGUI(show: false);
			if (FilterFieldShowed)
			{
				FinishSearch();
			}
		}
	}

	public void SetActiveSearchGUI(bool show)
	{
		searchGUI.SetActive(show);
	}

	public virtual void OnClickShowInputField()
	{
		if (FilterFieldShowed)
		{
			HideInputField();
		}
		else
		{
			StartSearch();
		}
		// Synced after the change: the open toggle follows the new field state and the clear
		// toggle follows empty text.
		FieldOpenToggleIsOn(FilterFieldShowed);
		FieldClearToggleIsOn(string.IsNullOrEmpty(filterInputField.text));
	}

	public virtual void ShowInputField()
	{
		filterInputField.gameObject.SetActive(value: true);
		filterInputField.Select();
		filterInputField.ActivateInputField();
	}

	public virtual void HideInputField()
	{
		filterInputField.gameObject.SetActive(value: false);
		FieldOpenToggleIsOn(FilterFieldShowed);
	}

	protected void SetActiveNotFoundMessage(bool show)
	{
		nothingFound.SetActive(show);
	}

	protected void FieldOpenToggleIsOn(bool isOn)
	{
		fieldOpenFakeToggle.isOn = isOn;
	}

	protected void FieldClearToggleIsOn(bool isOn)
	{
		fieldClearFakeToggle.isOn = isOn;
	}

	public abstract void Search();

	/// <summary>
	/// Acts only while the field is open; it then shows the message exactly when the list has no
	/// items.
	/// </summary>
	public virtual void ShowNothingFound()
	{
		if (FilterFieldShowed)
		{
			SetActiveNotFoundMessage(foundContentView.DataElements.Count < 1);
		}
	}

	/// <summary>
	/// Null results from either lookup are removed; duplicates are kept, so a folder found both by
	/// text and by id appears twice.
	/// </summary>
	protected List<FolderEntity> GetFolders(string fieldText, string[] customMarkup)
	{
		IFolderController folderController = LibraryFoldersImageController.IFolderController;
		List<FolderEntity> folders = folderController.FindFoldersByPartsOfWord(fieldText).ToList();
		foreach (string folderID in customMarkup)
		{
			folders.Add(folderController.FindFolderByID(folderID));
		}
		folders.RemoveAll((FolderEntity folder) => folder == null);
		return folders;
	}

	protected async void CooldownSearch()
	{
		coolDownSearch = true;
		await UniTask.Delay(COOLDOWN_SEARCH, ignoreTimeScale: false, PlayerLoopTiming.Update, default(CancellationToken));
		coolDownSearch = false;
	}

	/// <summary>
	/// Returns true at once without a cooldown. Each pass cancels other waiters and waits 350 ms on
	/// a new source; if a newer caller cancels it, the result is false and the older search is
	/// dropped.
	/// </summary>
	protected async UniTask<bool> WaitCoolDown()
	{
		while (coolDownSearch)
		{
			CancelTokenizeTasks();
			if (!(await UniTaskExtension.DelayOrCancelling(COOLDOWN_SEARCH, cancellationTokenSource)))
			{
				return false;
			}
		}
		return true;
	}

	public void CancelTokenizeTasks()
	{
		cancellationTokenSource?.Cancel();
		cancellationTokenSource = new CancellationTokenSource();
	}
}
