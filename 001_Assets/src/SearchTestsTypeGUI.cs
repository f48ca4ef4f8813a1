/*
 * Button for one test type in the search type picker: SetData fills its localized name and a
 * tooltip that reads TypeData each time it is shown, and a click runs the stored handler and plays
 * the click sound.
 */
using System;
using TMPro;
using UnityEngine;

public class SearchTestsTypeGUI : DataBinded
{
	public class SearchTestsTypeGUIData
	{
		public string tooltip;

		public string typeName;

		public Action onClick;

		public SearchTestsTypeGUIData(string tooltip, string typeName, Action onClick)
		{
			this.tooltip = tooltip;
			this.typeName = typeName;
			this.onClick = onClick;
		}
	}

	[SerializeField]
	private IncapsulateToolTipHolder toolTip;

	[SerializeField]
	private TMP_Text name;

	public SearchTestsTypeGUIData TypeData { get; private set; }

	public override void SetData(object data)
	{
		base.SetData(data);
		TypeData = (data as SearchTestsTypeGUIData);
		// Null data leaves the previous text and tooltip in place.
		if (TypeData != null)
		{
			toolTip.SetHighlightedText(() => LanguageControl.languagecontrol.GetbyIndex(TypeData.tooltip));
			name.text = LanguageControl.languagecontrol.GetbyIndex(TypeData.typeName);
		}
	}

	public void SetFontSize(int fontSize)
	{
		name.fontSize = fontSize;
	}

	public override void OnClick()
	{
		TypeData.onClick();
		CardsAppSchoolTestController.Instance.ClickSound();
	}
}
