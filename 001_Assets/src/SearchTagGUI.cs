/// <summary>
/// Previews a tag in the lessons search placeholder, restores the saved placeholder text when the
/// pointer leaves, and on click commits the placeholder as the user tag, then clears both.
/// </summary>
public class SearchTagGUI : TagGUI
{
	private string previousTextInField = "";

	public override void SetData(object data)
	{
		TagGuiData = (data as TagGUI.TagGUIData);
		if (data == null)
		{
			ShowDataWindow(show: false);
			SetPreviousTextInField(string.Empty);
		}
		else
		{
			SetTagText();
		}
	}

	private void SetPreviousTextInField(string prevText)
	{
		previousTextInField = prevText;
	}

	public override void AddTag()
	{
		ContentController.Instance.ClickSound();
		// Keeps the field's text from before the preview so pointer exit can restore it.
		SetPreviousTextInField(SearchLessonsController.Instance.SelectedTagFieldText);
		SearchLessonsController.Instance.SetTagsPlaceHolderText(TagGuiData.Tag);
	}

	public void OnPointerExit()
	{
		SearchLessonsController.Instance.SetTagsPlaceHolderText(previousTextInField);
	}

	public override void OnClick()
	{
		ContentController.Instance.ClickSound();
		SearchLessonsController.Instance.SetUserTagFromPlaceHolder();
		SetPreviousTextInField(string.Empty);
		SearchLessonsController.Instance.SetTagsPlaceHolderText(string.Empty);
	}
}
