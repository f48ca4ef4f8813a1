/*
 * Filters the school tests list by typed words, selected themes and one chosen test type, and
 * fills the type picker with only the types that still have matching tests. Search combines a word
 * check, a type check and the selected themes (a theme with nested themes also matches its nested
 * ones) with an external extra filter. It hands the result to CardsAppSchoolTestController and
 * publishes it through OnFilterChanges. Theme slots, the type picker and the input field all rerun
 * Search, and FinishSearch clears themes, type and filter before searching again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SearchTestsController : SearchContentController
{
	[SerializeField]
	protected Canvas searchCanvas;

	[SerializeField]
	protected LessonThemesView themesView;

	/// <summary>
	/// Fixed theme slots; a slot with null guiData is free, and CurrentSearchingThemes reads the
	/// filled ones in list order.
	/// </summary>
	[SerializeField]
	protected List<SearchTestsDeckGUI> selectedThemes;

	[SerializeField]
	protected ScrollRect chooseTestTypeWindow;

	[SerializeField]
	protected Text currentTestTypeText;

	[SerializeField]
	protected GameObject searchFilterHolder;

	[SerializeField]
	protected List<SearchTestsTypeGUI> availableTestTypes;

	[SerializeField]
	protected Slider contentSlider;

	[SerializeField]
	protected RectTransform contentRectTransform;

	[SerializeField]
	protected GridLayoutGroup contentLayoutGroup;

	private const string TEST_TYPES_DATA_TAG = "testTypeData";

	/// <summary>
	/// Extra condition applied on top of every FilterTests call here; by default every test passes.
	/// </summary>
	private Predicate<TestData> logopediaFilterForTests = (TestData _) => true;

	private int startCanvasLayer;

	private List<SearchTestsTypeGUI.SearchTestsTypeGUIData> testTypesData;

	/// <summary>
	/// Last published predicate, without logopediaFilterForTests; null means no search filter, so
	/// StartSearch then publishes the default theme-only one.
	/// </summary>
	private Predicate<KeyValuePair<string, TestData>> filterTests;

	private TestData.TestTypes testType;

	/// <summary>
	/// Both events start with an empty handler, so raising them needs no subscriber.
	/// </summary>
	public event Action<Predicate<KeyValuePair<string, TestData>>> OnFilterChanges = delegate
	{
	};

	public event Action<bool> OnStartChooseType = delegate
	{
	};

	private void Start()
	{
		startCanvasLayer = searchCanvas.sortingOrder;
		// Starts with all types and closes the picker, which also raises OnStartChooseType(false).
		SetCurrentPlayerType(TestData.TestTypes.NotValidType);
		if (themesView.DataElements == null)
		{
			SetUpThemesView(ThemeViewSchoolController.Instance.Decks);
		}
		searchFilterHolder.SetActive(value: false);
	}

	private Predicate<KeyValuePair<string, TestData>> FilterTestsIncludeNested(string[] currentSearchingThemes, Func<KeyValuePair<string, TestData>, bool> filterByWord, Func<KeyValuePair<string, TestData>, bool> filterByType)
	{
		// For every selected theme the test's tags must hold that theme or, if it has nested
		// themes, the theme or one of its nested themes; the word and type checks must hold too.
		return (KeyValuePair<string, TestData> pair) => currentSearchingThemes.All((string theme) => (!CheckThemeHavingNesteds(theme)) ? pair.Value.Tags.Contains(theme) : CheckNestedsThemeInRoot(pair.Value.Tags, theme)) && filterByWord(pair) && filterByType(pair);
	}

	private void ParseTestTypesData()
	{
		List<string> words = ContainsPartOfWordData.FindAllWordInSearchRequest(filterInputField.text.Trim(), ContainsPartOfWordData.LOGOPEDIA_WORDS_TO_MERGE_PREPOSITIONS);
		Func<TestData, bool> filterByWord = (TestData test) => test.AnyWordStartByPartOfWord(words);
		List<TestData> themeList = TestsRepository.Instance.TestsByThemeInWords(words);
		// A type is offered if some test matches the selected themes and either a typed word or
		// the word-based theme list; the current type is ignored, so other types stay selectable.
		List<TestData.TestTypes> availableTestTypes = CardsAppSchoolTestController.Instance.GetAvaibleTestTypes((TestData test) => CurrentSearchingThemes().All((string theme) => (!CheckThemeHavingNesteds(theme)) ? test.Tags.Contains(theme) : CheckNestedsThemeInRoot(test.Tags, theme)) && (themeList.Contains(test) || filterByWord(test)));
		testTypesData = new List<SearchTestsTypeGUI.SearchTestsTypeGUIData>();
		// Each tag string is a comma-separated record: field 0 must be an integer test type, field
		// 1 becomes typeName and field 2 tooltip; records keep tag order.
		string[][] typeTagFields = TagRepository.Instance.TagById("testTypeData").tags.Select((string tagStr) => tagStr.Split(',')).ToArray();
		foreach (string[] typeFields in typeTagFields)
		{
			int indexTestType = Convert.ToInt32(typeFields[0]);
			TestData.TestTypes tagTestType = TestRequestManager.TestTypeByInt(indexTestType);
			if (availableTestTypes.Contains(tagTestType))
			{
				// The handler captures this record's index, so clicking selects that type and
				// reruns Search.
				testTypesData.Add(new SearchTestsTypeGUI.SearchTestsTypeGUIData(typeFields[2], typeFields[1], delegate
				{
					OnClickNewPlayerType(indexTestType);
				}));
			}
		}
	}

	private void SetTypesGUI()
	{
		// Extra buttons get null data; types beyond the button count are not shown.
		for (int i = 0; i < availableTestTypes.Count; i++)
		{
			if (i < testTypesData.Count)
			{
				availableTestTypes[i].SetData(testTypesData[i]);
			}
			else
			{
				availableTestTypes[i].SetData(null);
			}
		}
	}

	private void UpdateStatusScrollView()
	{
		// Estimated list height is top padding plus one cell plus count times (cell + spacing),
		// ceiled; e.g. padding 10, cell 40, spacing 5 and 3 types give 10 + 40 + 135 = 185. Below
		// the content height the slider is locked at 1.
		float y = contentRectTransform.sizeDelta.y;
		int top = contentLayoutGroup.padding.top;
		top += Mathf.CeilToInt(contentLayoutGroup.cellSize.y);
		top += Mathf.CeilToInt(testTypesData.Count * contentLayoutGroup.cellSize.y + testTypesData.Count * contentLayoutGroup.spacing.y);
		contentSlider.interactable = top >= y;
		if (!contentSlider.interactable)
		{
			contentSlider.value = 1f;
		}
	}

	public void UpdateActiveStatusForTypes()
	{
		// Order matters: both later steps read the testTypesData built here.
		ParseTestTypesData();
		SetTypesGUI();
		UpdateStatusScrollView();
	}

	public void SetAdditionalFilterForTests(Predicate<TestData> filter)
	{
		// Used from the next Search on; it never enters filterTests or OnFilterChanges.
		logopediaFilterForTests = filter;
	}

	public override void OnValueFilterFieldChanged()
	{
		base.OnValueFilterFieldChanged();
		UpdateActiveStatusForTypes();
	}

	public override void ShowInputField()
	{
		searchFilterHolder.SetActive(value: true);
		base.ShowInputField();
	}

	public override void HideInputField()
	{
		searchFilterHolder.SetActive(value: false);
		base.HideInputField();
	}

	private void SearchWithoutThemeList(string[] currentSearchingThemes, Func<KeyValuePair<string, TestData>, bool> filterByWord, Func<KeyValuePair<string, TestData>, bool> filterByType)
	{
		Predicate<KeyValuePair<string, TestData>> predicate = null;
		// With no themes only words and type count; otherwise the nested-aware theme check is
		// added. Either way the stored predicate leaves out logopediaFilterForTests.
		if (currentSearchingThemes.Length == 0)
		{
			predicate = ((KeyValuePair<string, TestData> pair) => filterByWord(pair) && filterByType(pair));
			CardsAppSchoolTestController.Instance.FilterTests((KeyValuePair<string, TestData> pair) => predicate(pair) && logopediaFilterForTests(pair.Value));
		}
		else
		{
			predicate = FilterTestsIncludeNested(currentSearchingThemes, filterByWord, filterByType);
			CardsAppSchoolTestController.Instance.FilterTests((KeyValuePair<string, TestData> pair) => predicate(pair) && logopediaFilterForTests(pair.Value));
		}
		filterTests = predicate;
		this.OnFilterChanges(filterTests);
	}

	public override async void Search()
	{
		if (!(await WaitCoolDown()))
		{
			return;
		}
		// Once the cooldown wait succeeds, any running test, pending tokenize tasks and NPC speech
		// are stopped before the list changes.
		CardsAppSchoolTestController.Instance.FinishActiveTest();
		CardsAppSchoolTestController.Instance.CancelTokenizeTasks();
		CardsAppSchoolTestController.Instance.ShutUpNpc();
		// When inactive, the controller's search predicate is cleared and nothing else happens.
		if (!base.gameObject.activeInHierarchy)
		{
			CardsAppSchoolTestController.Instance.SetSearchFilterPredicate(null);
			return;
		}
		CooldownSearch();
		var currentSearchingThemes = CurrentSearchingThemes();
		bool isAllTypes = testType == TestData.TestTypes.NotValidType;
		// No text, themes or type: the stored filter is reset and only logopediaFilterForTests
		// applies; OnFilterChanges is not raised.
		if (emptyInputField && !currentSearchingThemes.Any() && isAllTypes)
		{
			ResetTestFilter();
			CardsAppSchoolTestController.Instance.FilterTests((KeyValuePair<string, TestData> data) => logopediaFilterForTests(data.Value));
			return;
		}
		var words = ContainsPartOfWordData.FindAllWordInSearchRequest(filterInputField.text.Trim(), ContainsPartOfWordData.LOGOPEDIA_WORDS_TO_MERGE_PREPOSITIONS);
		Func<KeyValuePair<string, TestData>, bool> filterByWord = (KeyValuePair<string, TestData> pair) => pair.Value.AnyWordStartByPartOfWord(words);
		var filterByType = (!isAllTypes) ? ((Func<KeyValuePair<string, TestData>, bool>)((KeyValuePair<string, TestData> pair) => pair.Value.TestType == testType)) : ((Func<KeyValuePair<string, TestData>, bool>)((KeyValuePair<string, TestData> _) => true));
		// With a theme open, matching is by words only; otherwise tests in the word-based theme
		// list may pass without a word match, and an empty list falls back to words.
		if (!string.IsNullOrEmpty(ThemeViewSchoolController.Instance.CurrentTheme))
		{
			SearchWithoutThemeList(currentSearchingThemes, filterByWord, filterByType);
		}
		else
		{
			var themeList = TestsRepository.Instance.TestsByThemeInWords(words);
			if (themeList.Count == 0)
			{
				SearchWithoutThemeList(currentSearchingThemes, filterByWord, filterByType);
			}
			else
			{
				Predicate<KeyValuePair<string, TestData>> predicate = null;
				if (currentSearchingThemes.Length == 0)
				{
					// A test passes by a word match or by being in the theme list, and must also
					// have the chosen type.
					predicate = ((KeyValuePair<string, TestData> pair) => (filterByWord(pair) || themeList.Contains(pair.Value)) && filterByType(pair));
					CardsAppSchoolTestController.Instance.FilterTests((KeyValuePair<string, TestData> pair) => predicate(pair) && logopediaFilterForTests(pair.Value));
				}
				else
				{
					// As in FilterTestsIncludeNested, a selected theme with nested themes also
					// matches tests tagged with a nested one.
					predicate = ((KeyValuePair<string, TestData> pair) => currentSearchingThemes.All((string theme) => (!CheckThemeHavingNesteds(theme)) ? pair.Value.Tags.Contains(theme) : CheckNestedsThemeInRoot(pair.Value.Tags, theme)) && (filterByWord(pair) || themeList.Contains(pair.Value)) && filterByType(pair));
					CardsAppSchoolTestController.Instance.FilterTests((KeyValuePair<string, TestData> pair) => predicate(pair) && logopediaFilterForTests(pair.Value));
				}
				filterTests = predicate;
				this.OnFilterChanges(filterTests);
			}
		}
	}

	public override void StartSearch()
	{
		base.StartSearch();
		// The open theme, if any, overwrites the first slot.
		SetFirstThemeSearch(ThemeViewSchoolController.Instance.CurrentTheme);
		if (filterTests == null)
		{
			SetDefaultTestFilter();
		}
	}

	private void SetDefaultTestFilter()
	{
		string[] currentSearchingThemes = CurrentSearchingThemes();
		// Checks themes only; with no theme selected every test passes.
		filterTests = ((KeyValuePair<string, TestData> pair) => currentSearchingThemes.All((string theme) => (!CheckThemeHavingNesteds(theme)) ? pair.Value.Tags.Contains(theme) : CheckNestedsThemeInRoot(pair.Value.Tags, theme)));
		this.OnFilterChanges(filterTests);
	}

	private void ResetTestFilter()
	{
		filterTests = null;
	}

	public override void ClearFilterInputField()
	{
		// Clearing an already empty field ends the whole search; otherwise only the text is
		// cleared.
		if (emptyInputField)
		{
			FinishSearch();
		}
		else
		{
			base.ClearFilterInputField();
		}
	}

	public override void FinishSearch()
	{
		ResetTestFilter();
		HideInputField();
		SetActiveNotFoundMessage(show: false);
		ClearThemesSearch();
		SetCurrentPlayerType(TestData.TestTypes.NotValidType);
		onFinishSearch();
		// An empty field reruns Search, now with no text, themes or type; otherwise the base
		// method clears the text.
		if (emptyInputField)
		{
			Search();
		}
		else
		{
			base.ClearFilterInputField();
		}
	}

	public override void ShowNothingFound()
	{
		// Managed only while the filter field is shown; with nothing found the check-answer button
		// is disabled too.
		if (FilterFieldShowed)
		{
			if (foundContentView.DataElements.Count < 1)
			{
				SetActiveNotFoundMessage(show: true);
				TestView.Instance.SetActiveCheckAnswerButton(buttonActive: false);
			}
			else
			{
				SetActiveNotFoundMessage(show: false);
			}
		}
	}

	public void ChangeCanvasLayer(bool goToLow)
	{
		// 0 sends the canvas to the bottom; false restores the order captured in Start.
		searchCanvas.sortingOrder = (goToLow ? 0 : startCanvasLayer);
	}

	public void SetUpThemesView(IEnumerable<string> decks)
	{
		IEnumerable<string> source = decks.Where((string deck) => CheckerDataThemeService.HasAnyTestsIncludeNestedThemes(deck));
		themesView.DataElements = source.Cast<object>().ToList();
	}

	private string[] CurrentSearchingThemes()
	{
		return selectedThemes.Where((SearchTestsDeckGUI theme) => theme.guiData != null).Select((SearchTestsDeckGUI theme) => theme.guiData.Theme).ToArray();
	}

	private bool CheckThemeHavingNesteds(string theme)
	{
		return TagRepository.Instance.ThemesTree.GetNestedThemes(theme).Count > 0;
	}

	private bool CheckNestedsThemeInRoot(List<string> nestedsTheme, string rootTheme)
	{
		// True when the tags hold the root itself or any of its nested themes.
		if (nestedsTheme.Contains(rootTheme))
		{
			return true;
		}
		foreach (string nestedTheme in TagRepository.Instance.ThemesTree.GetNestedThemes(rootTheme).Select((ClosureTree.Node<string> node) => node.Data))
		{
			if (nestedsTheme.Contains(nestedTheme))
			{
				return true;
			}
		}
		return false;
	}

	public virtual void AddThemeToSearch(string theme, Sprite themeSprite)
	{
		// Empty or already selected themes are ignored; a new one takes the first free slot, and
		// First throws when none is free.
		if (!string.IsNullOrEmpty(theme) && !CurrentSearchingThemes().Contains(theme))
		{
			(from dataBinded in selectedThemes
			where dataBinded.guiData == null
			select dataBinded).First().SetData(new SearchDeckGUI.SearchDeckGUIData(theme));
			UpdateActiveStatusForTypes();
			themesView.AllThemesShow(show: false);
			Search();
		}
	}

	private void ClearThemesSearch()
	{
		selectedThemes.ForEach(delegate(SearchTestsDeckGUI deck)
		{
			deck.SetData(null);
		});
	}

	private void SetFirstThemeSearch(string theme)
	{
		if (!string.IsNullOrEmpty(theme))
		{
			selectedThemes[0].SetData(new SearchDeckGUI.SearchDeckGUIData(theme));
		}
	}

	public void ShowChooseTypeWindow(bool show)
	{
		if (show)
		{
			UpdateActiveStatusForTypes();
		}
		chooseTestTypeWindow.gameObject.SetActive(show);
		this.OnStartChooseType(show);
	}

	public void OnClickChoosePlayerType()
	{
		ShowChooseTypeWindow(!chooseTestTypeWindow.gameObject.activeSelf);
	}

	public void OnClickNewPlayerType(int type)
	{
		SetCurrentPlayerType(TestRequestManager.TestTypeByInt(type));
		Search();
	}

	public void OnClickAllTypes()
	{
		SetCurrentPlayerType(TestData.TestTypes.NotValidType);
		Search();
	}

	private void SetCurrentPlayerType(TestData.TestTypes type)
	{
		// Any type change closes the picker and shows the localized type name.
		ShowChooseTypeWindow(show: false);
		testType = type;
		currentTestTypeText.text = LanguageControl.languagecontrol.GetbyIndex(TestRequestManager.TestTypeName(type));
	}
}
