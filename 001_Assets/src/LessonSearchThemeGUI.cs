using UnityEngine;
using Scripts.CL.UI;

/// <summary>
///     Элемент темы полей поиска уроков.
/// </summary>
public class LessonSearchThemeGUI : DataBinded
{
	/// <summary>
	///     Иконка поля поиска уроков.
	/// </summary>
	[SerializeField] protected DeckImage theme;

	/// <summary>
	///     Описание поля поиска урока.
	/// </summary>
	[SerializeField] protected DeckToolTipHolder toolTip;

	/// <summary>
	///     Изображение поля поиска уроков, выбранного пользователем из файла.
	/// </summary>
	public Sprite ThemeImage => theme.Sprite;

	/// <summary>
	///     Имя поля поиска уроков.
	/// </summary>
	public string ThemeName { get; private set; }

	/// <summary>
	///     Настройка темы поиска уроков.
	/// </summary>
	/// <param name="data">Имя темы.</param>
	public override void SetData(object data)
	{
		// Non-string data, such as null from slot clearing, gives a null name and skips the image
		// and tooltip below.
		ThemeName = data as string;
		base.SetData(data);
		if (string.IsNullOrEmpty(ThemeName))
		{
			return;
		}

		// The theme name doubles as the image key and the tooltip text.
		theme.SetImage(ThemeName);
		toolTip.SetDeckNameToToolTip(ThemeName);
	}

	/// <summary>
	///     Добавить тему к полю поиска урока.
	/// </summary>
	public override void OnClick()
	{
		ContentController.Instance.ClickSound();
		SearchLessonById.Instance.AddThemeToSearch(ThemeName);
		// The theme list is hidden before searching so the results are not covered.
		SearchLessonById.Instance.AllThemesShow(false);
		SearchLessonById.Instance.Search();
	}
}
