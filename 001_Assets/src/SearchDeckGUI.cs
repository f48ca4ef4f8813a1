/*
 * Shows one search theme (deck) as an image, a tooltip and button states. The window is shown only
 * for data with a non-empty theme. The remove button takes the theme out of the lesson search and
 * clears the element.
 */
using UnityEngine;
using UnityEngine.UI;
using Scripts.CL.UI;

public class SearchDeckGUI : DataBinded
{
	[System.Serializable]
	public class SearchDeckGUIData
	{
		[SerializeField]
		private string theme;

		public string Theme => theme;

		public SearchDeckGUIData(string theme)
		{
			this.theme = theme;
		}
	}

	[SerializeField]
	protected DeckImage themeImage;

	[SerializeField]
	protected GameObject removeThemeButton;

	[SerializeField]
	protected Button addNewTag;

	[SerializeField]
	protected DeckToolTipHolder toolTip;

	public SearchDeckGUIData guiData { get; protected set; }

	public override void SetData(object data)
	{
		guiData = data as SearchDeckGUIData;
		ShowDataWindow(guiData != null && !string.IsNullOrEmpty(guiData.Theme));
		// Runs only when the window ended up visible, so guiData is non-null and has a theme here.
		if (window.activeSelf)
		{
			SetButtonsState();
			SetThemeImage();
			SetToolTipText();
		}
	}

	/// <summary>
	/// Reached from SetData only with a non-empty theme, where the remove button shows and adding a
	/// tag is disabled.
	/// </summary>
	protected virtual void SetButtonsState()
	{
		removeThemeButton.SetActive(!string.IsNullOrEmpty(guiData.Theme));
		addNewTag.interactable = string.IsNullOrEmpty(guiData.Theme);
	}

	protected void SetThemeImage()
	{
		themeImage.SetImage(guiData.Theme);
	}

	private void SetToolTipText()
	{
		toolTip.SetDeckNameToToolTip(guiData.Theme);
	}

	public virtual void RemoveThemeFromSearch()
	{
		ContentController.Instance.ClickSound();
		SearchLessonById.Instance.RemoveThemeFromSearch(guiData.Theme);
		// Clearing with null hides the window.
		SetData(null);
	}
}
