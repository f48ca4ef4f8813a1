/*
 * Acts as the single scene-wide lesson player: it validates a lesson, stores a copy of it and the
 * student id, picks an ILessonPlayer strategy from the lesson's PlayerType, then hands the start,
 * each element result, the report and the stop to that strategy. Progress is held in
 * PassedElementsLesson, one entry per lesson element, and CurrentLessonElementIndex points into
 * it. Pages of the view and the counters used by the report read that same list. StartLesson has
 * to run before StopLesson, ReportAboutPassage or CheckCompleteLessonAndReport, because until then
 * no strategy exists. The nested classes carry per-element attempts and answers, serialized both
 * by Unity and by Newtonsoft JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LessonPlayerController : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake by the first instance; any later instance destroys its own GameObject.
	/// </summary>
	public static LessonPlayerController Instance { get; protected set; }

	/// <summary>
	/// Reads and writes go through Instance. With no instance the getter yields null and the setter
	/// does nothing.
	/// </summary>
	public static CardsAppLessonData PlayingLesson
	{
		get
		{
			return Instance == null ? (null) : (Instance.playingLesson);
		}
		private set
		{
			if (Instance != null)
				Instance.playingLesson = value;
		}
	}

	/// <summary>
	/// Indexes line up with the playing lesson's ObjectsInLesson when built by SetUpPassedElements.
	/// The list object is replaced when saved progress is supplied, so callers should not keep a
	/// reference across lesson starts.
	/// </summary>
	public List<PassedElementData> PassedElementsLesson { get; protected set; } = new List<PassedElementData>();

	public long CurrentStudentId { get { return currentStudentId; } }

	/// <summary>
	/// Any value at or below -1 makes CurrentLessonElement return null. No range check is done when
	/// it is set.
	/// </summary>
	public int CurrentLessonElementIndex { get; private set; }

	public LessonElementPlayerGUI CurrentElementGUIOfBaseType
	{
		get
		{
			// The modulo maps a lesson-wide index onto a view slot of the current page. With 6
			// slots, element 8 maps to slot 2, the same paging that GetElementsOnPage uses.
			return lessonView.ViewElementsDownCast[CurrentLessonElementIndex % lessonView.ViewElements.Count];
		}
	}

	public PassedElementData CurrentLessonElement
	{
		get { return (CurrentLessonElementIndex <= -1) ? (null) : (PassedElementsLesson[CurrentLessonElementIndex]); }
	}

	public bool ContainsNextElement
	{
		get
		{
			// With no playing lesson the lifted comparison is false. With 5 objects, index 3 gives
			// 5 > 4, which is true, and index 4 gives false.
			return PlayingLesson?.ObjectsInLesson.Count > CurrentLessonElementIndex + 1;
		}
	}

	public bool BaseTypeLessonPlayerViewed
	{
		get { return lessonView.ViewShowed && !reportWindow.activeSelf; }
	}

	public int PassedElementQuantity
	{
		get
		{
			// Counts the successful attempts of the current element. BasePassedElement and
			// SetVisibleNextElement compare it with 1 to detect a first success.
			return PassedElementsLesson[CurrentLessonElementIndex].Attempts.Count(complete => complete.Complete);
		}
	}

	public int PassingAttemptsElement
	{
		get
		{
			return PassedElementsLesson[CurrentLessonElementIndex].Attempts.Count;
		}
	}

	public bool CompleteLessonElement(int index)
	{
		// Out-of-range indexes return false instead of throwing.
		return (index >= 0 && index < PassedElementsLesson.Count) && PassedElementsLesson[index].Attempts.Any(complete => complete.Complete);
	}

	public int ElementsCountInLesson(Predicate<PassedElementData> predicate)
	{
		return PassedElementsLesson.Count(element => predicate(element));
	}

	/// <summary>
	/// "Fact" and "FactRequest" count as one kind here. Tests likewise group "Test" with
	/// "TestRequest".
	/// </summary>
	public int AllFactsCountInLesson
	{
		get
		{
			return ElementsCountInLesson(element => element.Type == "Fact" || element.Type == "FactRequest");
		}
	}

	public int AllTestsCountInLesson
	{
		get
		{
			return ElementsCountInLesson(element => element.Type == "Test" || element.Type == "TestRequest");
		}
	}

	public int SlidesCountInLesson
	{
		get
		{
			return ElementsCountInLesson(element => element.Type == "PupilSlide");
		}
	}

	/// <summary>
	/// An element counts as passed if any of its attempts succeeded, however many failed.
	/// </summary>
	public int PassedAllFactsCountInLesson
	{
		get
		{
			return ElementsCountInLesson(element => (element.Type == "Fact" || element.Type == "FactRequest") && element.Attempts.Any(complete => complete.Complete));
		}
	}

	public int PassedAllTestsCountInLesson
	{
		get
		{
			return ElementsCountInLesson(element => (element.Type == "Test" || element.Type == "TestRequest") && element.Attempts.Any(complete => complete.Complete));
		}
	}

	public int PassedSlidesCountInLesson
	{
		get
		{
			return ElementsCountInLesson(element => element.Type == "PupilSlide" && element.Attempts.Any(complete => complete.Complete));
		}
	}

	/// <summary>
	/// -1 means no student. It is the default argument of StartLesson, and StopLesson resets to it.
	/// </summary>
	protected long currentStudentId = -1;

	[SerializeField] protected CardsAppPleerLessonView lessonView;
	[SerializeField] protected QuestPracticePleerLessonView questPracticeLessonView;
	[SerializeField] protected LessonPleerIntro playerIntro;
	[SerializeField] protected GameObject reportWindow;
	[SerializeField] protected GameObject successFullText;
	[SerializeField] protected List<Text> lessonLabels;
	[SerializeField] protected Text reportTextFacts, reportTextTests, reportTextSlides;
	[SerializeField] protected LessonPlayerWaringWindow lessonPlayerWaringWindow;
	[Header("QuestPractice")]
	[SerializeField] protected Image questPracticeSlider;
	[SerializeField] protected TMP_Text questPracticeProgressText;
	[SerializeField] protected GameObject pupilSlideImage;
	[SerializeField] protected Button skipTaskButton;
	[SerializeField] protected GameObject skipTaskWindow;
	/// <summary>
	/// Used as the single answer of a skipped task in SkipCurrentTask.
	/// </summary>
	public const string SKIP_TASK = "SkipTask";

	/// <summary>
	/// Null until the first StartLesson, and replaced on every start.
	/// </summary>
	protected ILessonPlayer currentLessonPlayer;
	protected CardsAppLessonData playingLesson;

	protected virtual void Awake()
	{
		if (Instance == null)
			Instance = this;
		else
			Destroy(gameObject);
	}

	/// <summary>
	/// Any unrecognised type, null included, falls to the default branch and gets a
	/// DefaultLessonPlayer.
	/// </summary>
	public void ChoosePlayerByType(string type)
	{
		switch (type)
		{
			case "StrictPlayer":
				currentLessonPlayer = new StrictLessonPlayer();
				break;
			case "QuestPlayer":
				currentLessonPlayer = new QuestLessonPlayer();
				break;
			case "PracticePlayer":
				currentLessonPlayer = new PracticeLessonPlayer();
				break;
			case "DefaultPlayer":
				currentLessonPlayer = new DefaultLessonPlayer();
				break;
			default:
				currentLessonPlayer = new DefaultLessonPlayer();
				break;
		}
	}

	public virtual void StartCurrentLesson()
	{
		StartLesson(CardsAppLessonsController.Instance.CurrentLesson, null);
	}

	/// <summary>
	/// A null or empty lesson returns before any state changes. An empty lesson also shows a
	/// localized warning. Null progress lets the strategy start fresh.
	/// </summary>
	public virtual void StartLesson(CardsAppLessonData lesson, List<PassedElementData> progress, long student = -1)
	{
		if (lesson == null)
		{
			Debug.LogError("Not starting player: lesson null");
			return;
		}
		if (lesson.ObjectsInLesson.Count < 1)
		{
			CardsAppSchoolController.Instance.ShowMainWarningWindow(true, LanguageControl.languagecontrol.GetbyIndex("interface_label_366"));
			return;
		}

		SetStudent(student);
		CardsAppSchoolController.Instance.RegisterOpeningWindow(CardsAppSchoolController.Windows.PlayerWindow, false);
		CardsAppSchoolController.Instance.IsOnPlayerModeToggle();

		// From here PlayingLesson holds a new object built from the argument. The strategy,
		// though, is chosen from and started with the argument itself.
		SetPlayingLesson(lesson);
		ChoosePlayerByType(lesson.PlayerType);
		currentLessonPlayer.StartLesson(lesson, progress);
	}

	public void FinishLessonElement(CompleteElementData complete)
	{
		currentLessonPlayer?.FinishLessonElement(complete);
	}

	/// <summary>
	/// Runs in order: clears the test callback, stops the strategy, then clears the lesson and the
	/// student.
	/// </summary>
	public virtual void StopLesson(bool partial)
	{
		TestController.Instance.SetFromLessonCallback(null);
		currentLessonPlayer.StopLesson();
		SetPlayingLesson(null);
		SetStudent(-1);
	}

	public void ReportAboutPassage()
	{
		currentLessonPlayer.Report();
	}

	protected void SetStudent(long studentId)
	{
		currentStudentId = studentId;
	}

	public bool PlayerLessonViewShowed { get { return lessonView.ViewShowed; } }

	public bool QuestPracticeLessonViewShowed { get { return questPracticeLessonView.ViewShowed; } }

	public virtual void HidePlayerWindow(bool partial)
	{
		// Unloads unused assets first, then stops the lesson.
		Resources.UnloadUnusedAssets();
		StopLesson(partial);
	}

	public void ShowLessonView(bool show)
	{
		lessonView.ShowViewAndBackground(show);
	}

	public void ShowElementGUI(SerializablePicturesData element)
	{
		lessonView.ShowElement(element);
	}

	public void ShowQuestPracticeView(bool show)
	{
		questPracticeLessonView.ShowViewAndBackground(show);
	}

	/// <summary>
	/// Hides both views when asked or when no lesson plays. Otherwise it shows only the view
	/// matching QuestPracticeType and leaves the other untouched.
	/// </summary>
	public void HidePlayerUI(bool hide)
	{
		if (hide || PlayingLesson == null)
		{
			ShowQuestPracticeView(false);
			ShowLessonView(false);
		}
		else
		{
			if (PlayingLesson.QuestPracticeType)
				ShowQuestPracticeView(true);
			else
				ShowLessonView(true);
		}
	}

	public virtual void ReportWindowShow(bool show)
	{
		reportWindow.SetActive(show);
	}

	public void OnClickMuteTestSounds()
	{
		SpeechCashe.StopAllAudioSources();
	}

	/// <summary>
	/// Reports before StopLesson clears the playing lesson and the student id.
	/// </summary>
	public virtual bool CheckCompleteLessonAndReport()
	{
		if (currentLessonPlayer.CompleteLesson)
		{
			ReportAboutPassage();
			StopLesson(false);
			return true;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Each counter line is hidden when its total is 0, and the facts line is also hidden in quest
	/// practice. A type with no elements gives passed == total == 0, so it never blocks success.
	/// Example: 3 facts with 2 passed and no tests or slides shows "2 of 3" facts and no success,
	/// unless it is a quest practice lesson, where facts are ignored and success shows.
	/// </summary>
	public virtual void BuildReport()
	{
		var factQuantity = AllFactsCountInLesson;
		var testQuantity = AllTestsCountInLesson;
		var slidesQuantity = SlidesCountInLesson;

		var passedFactQuantity = PassedAllFactsCountInLesson;
		var passedTestQuantity = PassedAllTestsCountInLesson;
		var passedSlideQuantity = PassedSlidesCountInLesson;

		var questPractice = PlayingLesson.QuestPracticeType;

		if (questPractice || factQuantity == 0)
		{
			reportTextFacts.gameObject.SetActive(false);
		}
		else
		{
			reportTextFacts.gameObject.SetActive(true);
			reportTextFacts.text = "Прослушано " + passedFactQuantity + " из " + factQuantity + " фактов";
		}

		if (testQuantity == 0)
		{
			reportTextTests.gameObject.SetActive(false);
		}
		else
		{
			reportTextTests.gameObject.SetActive(true);
			reportTextTests.text = "Пройдено " + passedTestQuantity + " из " + testQuantity + " тестов";
		}

		if (slidesQuantity == 0)
		{
			reportTextSlides.gameObject.SetActive(false);
		}
		else
		{
			reportTextSlides.gameObject.SetActive(true);
			reportTextSlides.text = "Пройдено " + passedSlideQuantity + " из " + slidesQuantity + " слайдов";
		}

		bool success = (questPractice || passedFactQuantity == factQuantity) && (passedTestQuantity == testQuantity) && (passedSlideQuantity == slidesQuantity);
		successFullText.SetActive(success);
	}

	public void ClearPassedElements()
	{
		PassedElementsLesson.Clear();
	}

	/// <summary>
	/// A non-empty progress list is copied into a new list that holds the same entry objects.
	/// Otherwise each lesson object gets an empty entry with its type and id, in lesson order.
	/// </summary>
	public void SetUpPassedElements(CardsAppLessonData lesson, List<PassedElementData> progress)
	{
		ClearPassedElements();

		if (progress != null && progress.Count > 0)
		{
			PassedElementsLesson = new List<PassedElementData>(progress);
			return;
		}

		foreach (var element in lesson.ObjectsInLesson)
			PassedElementsLesson.Add(new PassedElementData(element.type, element._id));
	}

	/// <summary>
	/// Records the attempt and updates the marker first, then tells the lessons controller the
	/// element was viewed.
	/// </summary>
	public virtual void PassedLessonElement(CompleteElementData complete)
	{
		BasePassedElement(complete);
        AddViewElementForFork(complete.Complete);
    }

	public virtual void PassedQuestPracticeElement(CompleteElementData complete)
	{
		BasePassedQuestPracticeElement(complete);
        AddViewElementForFork(complete.Complete);
    }

	/// <summary>
	/// Completed attempts always notify. Failed ones notify unless the type is exactly "Fact", so a
	/// failed "FactRequest" still notifies.
	/// </summary>
	private void AddViewElementForFork(bool completeElement)
	{
        if (completeElement || CurrentLessonElement.Type != "Fact")
            CardsAppLessonsController.Instance.ViewNewAlienLessonElement(CurrentLessonElementIndex);
    }

	/// <summary>
	/// The last ShowCompleteMarkerElement argument is true only when the attempt just added is the
	/// first success. Attempts [false, true] give 1 success with the last one true, so the result
	/// is true. [true, true] gives 2 successes, so false.
	/// </summary>
	protected bool BasePassedElement(CompleteElementData complete)
	{
		if (CurrentLessonElementIndex < 0 || CurrentLessonElementIndex >= PassedElementsLesson.Count)
		{
			Debug.LogError("Current lesson element not initialization, index out of range: " + CurrentLessonElementIndex);
			return false;
		}
        
        PassedElementsLesson[CurrentLessonElementIndex].AddComplete(complete);

		lessonView.ShowCompleteMarkerElement(CurrentLessonElementIndex, lessonView.CurrentPage, PassedElementQuantity == 1 && PassedElementsLesson[CurrentLessonElementIndex].Attempts.Last().Complete);
		return true;
	}

	/// <summary>
	/// Same bounds check and recording as BasePassedElement, with no view marker.
	/// </summary>
	protected bool BasePassedQuestPracticeElement(CompleteElementData complete)
	{
		if (CurrentLessonElementIndex < 0 || CurrentLessonElementIndex >= PassedElementsLesson.Count)
		{
			Debug.LogError("Current lesson element not initialization, index out of range: " + CurrentLessonElementIndex);
			return false;
		}

		PassedElementsLesson[CurrentLessonElementIndex].AddComplete(complete);
		return true;
	}

	/// <summary>
	/// A single page never switches. Before the last page it moves forward when the current page is
	/// all complete and the next is not. On the last page it moves back under the same rule against
	/// the previous page.
	/// </summary>
	public bool TrySwitchPageLessonOnComplete()
	{
		if (lessonView.TotalPages == 1)
			return false;

		var currentPageElements = GetElementsOnPage(lessonView.CurrentPage);
		if (lessonView.CurrentPage < lessonView.TotalPages - 1)
		{
			var nextPageElements = GetElementsOnPage(lessonView.CurrentPage + 1);

			if (IsCompletedElementsAll(currentPageElements) && !IsCompletedElementsAll(nextPageElements))
			{
				lessonView.NextPage();
				return true;
			}
		}
		else
		{
			var prevPageElements = GetElementsOnPage(lessonView.CurrentPage - 1);

			if (IsCompletedElementsAll(currentPageElements) && !IsCompletedElementsAll(prevPageElements))
			{
				lessonView.PrevPage();
				return true;
			}
		}

		return false;
	}

	protected IEnumerable<PassedElementData> GetElementsOnPage(int page)
	{
		// Throws for pages outside 0 to TotalPages - 1.
		if (!page.IsWithinRange(0, lessonView.TotalPages - 1))
			throw new ArgumentOutOfRangeException("page", string.Format("Going beyond the page range: 0/{0}", lessonView.TotalPages));

		// With 14 elements and 6 slots, page 2 starts at 12 and the clamp gives a count of 2. A
		// page past the data would get a count of 0.
		int startIndex = lessonView.ViewElements.Count * page;
		int count = Mathf.Clamp(PassedElementsLesson.Count - startIndex, 0, lessonView.ViewElements.Count);
		return PassedElementsLesson.GetRange(startIndex, count);
	}

	protected bool IsCompletedElementsAll(IEnumerable<PassedElementData> elements)
	{
		// An empty page counts as complete, since All is true for an empty sequence.
		return elements.All(element => element.Attempts.Any(complete => complete.Complete));
	}

	public virtual void SetPlayingLesson(CardsAppLessonData lesson)
	{
		// Stores a new CardsAppLessonData built from the given lesson and its Id, not the given
		// object itself.
		PlayingLesson = lesson == null ? (null) : (new CardsAppLessonData(lesson, lesson.Id));
	}

	public void SetCurrentLessonElement(int elementIndex)
	{
		CurrentLessonElementIndex = elementIndex;
	}

	public void SetVisibleNextElement()
	{
		// The latest attempt must have succeeded and be the only success. A later success after an
		// earlier one does not unlock again.
		var elementComplete = PassedElementsLesson[CurrentLessonElementIndex].Attempts[PassingAttemptsElement - 1].Complete && PassedElementQuantity == 1;
		if (ContainsNextElement && elementComplete)
		{
			// Passes the lesson-wide index of the next element, not a page slot.
			lessonView.ShowLockedElement(CurrentLessonElementIndex + 1);
		}
	}

	public void SetLessonDataElements(IEnumerable<object> elements)
	{
		lessonView.DataElements = new List<object>(elements);
	}

	public void SetUpQuestPracticeFactsView(CardsAppLessonData lessonData)
	{
		// Select runs before Where, so each fact keeps its position in the whole lesson. Facts at
		// positions 0 and 3 keep 0 and 3.
		var facts = lessonData.ObjectsInLesson.Select((element, index) => new QuestPracticePleerLessonView.ContentContainer(element, index, false))
			.Where(container => IsFact(container.Data)).ToArray();

		questPracticeLessonView.SetFacts(facts);
	}

	private bool IsFact(SerializablePicturesData data)
	{
		return data.type == "Fact" || data.type == "FactRequest";
	}

	protected void CleaningLessonViews()
	{
		lessonView.DataElements = new List<object>();
		questPracticeLessonView.DataElements = new List<object>();
	}

	public void SetLessonLabel()
	{
		// Falls back to a localized label when the lesson label is null or empty, or when no
		// lesson plays.
		lessonLabels.ForEach(label => label.text = string.IsNullOrEmpty(PlayingLesson?.Label) ? LanguageControl.languagecontrol.GetbyIndex("interface_label_367") : PlayingLesson?.Label);
	}
	
	public void ShowQuestPracticeBar()
	{		
		QuestPracticeChangeSliderValue();
	}
	
	public void QuestPracticeChangeSliderValue()
	{
		var questPracticeIndexes = PlayingLesson.QuestPracticeElementsIndexes();
		// Gives the 1-based position of the current element among quest practice elements, or 0
		// when it is not one. With indexes [1, 4, 6] and current 4, the number is 2 and the fill
		// is 2/3.
		int elementNumber = questPracticeIndexes.FindIndex(index => index == CurrentLessonElementIndex) + 1;
		questPracticeSlider.fillAmount = 1f / questPracticeIndexes.Count * elementNumber;
		var maxValue = PlayingLesson.QuestPracticeElementsCount;
		// The denominator here comes from QuestPracticeElementsCount, not from the index list used
		// for the fill.
		questPracticeProgressText.text = $"{elementNumber}/{maxValue}";
	}

	public void ShowMainQuestPracticeElement(bool pupilSlide)
    {
		TestView.Instance.ShowMainTestWindow(!pupilSlide);
		pupilSlideImage.SetActive(pupilSlide);
	}

	public void ShowPupilSlide()
	{
		// Silences NPCs and hides the character (only in quest practice lessons), then opens the
		// current element's slide with its first sound or an empty string.
		QuestController.ShutUpEveryoneNPC();
		ManageIra(false);
		PupilSlideManager.Instance.SetupAndShowPlayerWindow(PlayingLesson.ObjectsInLesson[CurrentLessonElementIndex]._id, PlayingLesson.ObjectsInLesson[CurrentLessonElementIndex].sounds.Count > 0 ? PlayingLesson.ObjectsInLesson[CurrentLessonElementIndex].sounds[0] : "", null);
	}

	public void ManageIra(bool show)
    {
		if (PlayingLesson?.QuestPracticeType == true)
		{
			TestView.Instance.IraShowingManage(show);
		}
	}

	public void SetActiveSkipTaskButton(bool show)
	{
		skipTaskButton.gameObject.SetActive(show);
	}

	public void SetInteractableSkipTaskButton(bool interactable)
	{
		skipTaskButton.interactable = interactable;
	}

	public void SetActiveSkipTaskWindow(bool show)
	{
		skipTaskWindow.SetActive(show);
	}

	public void SkipCurrentTask()
	{
		QuestController.ShutUpEveryoneNPC();
		TestController.Instance.ShutUpNpc();
		// Goes through the strategy like a normal result, as a failed attempt whose only answer is
		// SKIP_TASK.
		FinishLessonElement(new CompleteElementData(false, new[] { SKIP_TASK}));
	}

	public void StartLessonWithLessonInfo()
	{
		// With no objects it warns and sets the back button as the warning callback. A lesson that
		// is not well formed gets the player warning window. Otherwise the intro for its player
		// type shows if one exists, else the lesson starts at once.
		if (CardsAppLessonsController.Instance.ObjectsInLessonCount < 1)
		{
			CardsAppSchoolController.Instance.ShowMainWarningWindow(true, LanguageControl.languagecontrol.GetbyIndex("interface_label_366"));
			CardsAppSchoolController.Instance.SetMainWarningCallback(CardsAppSchoolController.Instance.BackButtonOnClick);
		}
		else
		{
			if (!CardsAppLessonsController.Instance.CurrentLesson.IsWellFormedLesson)
			{
				lessonPlayerWaringWindow.Show();
			}
			else
			{
				if (playerIntro.ActivateIntroByType(CardsAppLessonsController.Instance.CurrentLesson.PlayerType))
				{
					playerIntro.ShowLessonInfo(CardsAppLessonsController.Instance.CurrentLesson.PlayerType, null);
				}
				else
				{
					StartCurrentLesson();
				}
			}
		}
	}

	public void HideLessonPlayerIntro()
	{
		playerIntro.HideLessonInfo();
	}

	/// <summary>
	/// Runs afterIntro immediately when no PupilSlide intro exists. Otherwise the intro receives
	/// it.
	/// </summary>
	public void ShowPupilSlideIntro(Action afterIntro)
	{
		if (playerIntro.ActivateIntroByType("PupilSlide"))
		{
			playerIntro.ShowLessonInfo("PupilSlide", afterIntro);
		}
		else
		{
			afterIntro?.Invoke();
		}
	}

	public enum LessonResult
	{
		NoComplete,
		HalfComplete,
		FullComplete
	}

	public enum LessonPlayerType
	{
		Default,
		Strict,
		Quest,
		Practice,
		None,
	}

	/// <summary>
	/// Progress of one lesson element: its type, id and ordered attempts. The private fields are
	/// what Unity and Newtonsoft serialize, while the public properties are ignored by JSON.
	/// </summary>
	[Serializable]
	public class PassedElementData
	{
		public PassedElementData(string type, string elementId)
		{
			this.type = type;
			id = elementId;
			attempts = new List<CompleteElementData>();
		}

		public PassedElementData(string type, string elementId, CompleteElementData completeData)
		{
			this.type = type;
			id = elementId;
			attempts = new List<CompleteElementData>() { completeData };
		}

		/// <summary>
		/// The new list holds the same CompleteElementData objects. When the source has no attempts
		/// list, attempts stays null.
		/// </summary>
		public PassedElementData(PassedElementData data)
		{
			type = data.type;
			id = data.id;

			if (data.attempts != null)
				attempts = new List<CompleteElementData>(data.attempts);
		}

		/// <summary>
		/// Each field is set only when its key is present in the token. A missing "attempts" leaves
		/// the list null.
		/// </summary>
		[JsonConstructor]
		public PassedElementData(Newtonsoft.Json.Linq.JToken jResultObj)
		{
			if (jResultObj.Value<Newtonsoft.Json.Linq.JToken>("type") != null)
			{
				type = jResultObj.Value<string>("type");
			}
			if (jResultObj.Value<Newtonsoft.Json.Linq.JToken>("id") != null)
			{
				id = jResultObj.Value<string>("id");
			}
			if (jResultObj.Value<Newtonsoft.Json.Linq.JArray>("attempts") != null)
			{
				attempts = ParseAttempts(jResultObj.Value<Newtonsoft.Json.Linq.JArray>("attempts"));
			}
		}

		private List<CompleteElementData> ParseAttempts(Newtonsoft.Json.Linq.JArray jAttempts)
		{
			return jAttempts.Select(result => new CompleteElementData(result)).ToList();
		}

		[JsonIgnore]
		public List<CompleteElementData> Attempts { get { return attempts; } }
		[SerializeField, JsonProperty] private List<CompleteElementData> attempts;

		[JsonIgnore]
		public string Type { get { return type; } }
		[SerializeField, JsonProperty] private string type;

		[JsonIgnore]
		public string ID { get { return id; } }
		[SerializeField, JsonProperty] private string id;

		public void AddComplete(CompleteElementData complete)
		{
			attempts.Add(complete);
		}

		public override int GetHashCode()
		{
			// The 31 multiplier makes attempt order matter, matching the ordered SequenceEqual in
			// Equals.
			return id.GetHashCode() ^ type.GetHashCode() ^ attempts.Aggregate(19, (current, attempt) => current * 31 + attempt.GetHashCode());
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			PassedElementData otherElement = obj as PassedElementData;
			if (otherElement == null)
				return false;

			// Equal when type, id and the attempts in order match, each attempt compared by
			// CompleteElementData.Equals.
			bool typeEq = otherElement.type == type;
			bool idEq = otherElement.id == id;
			bool attemptsEq = otherElement.attempts.SequenceEqual(attempts);
			return typeEq && idEq && attemptsEq;
		}
	}

	/// <summary>
	/// One attempt: a success flag and its answers.
	/// </summary>
	[Serializable]
	public class CompleteElementData
	{
		private const string CARD_ELEMENT_DATA = "CardElementData";
		public CompleteElementData(bool complete, string[] answers)
		{
			this.complete = complete;
			// Copies the array, so later changes by the caller do not reach the stored answers.
			this.answers = new string[answers.Length];
			answers.CopyTo(this.answers, 0);
		}

		public CompleteElementData(Newtonsoft.Json.Linq.JToken jComplete)
		{
			complete = jComplete.Value<bool>("complete");
			answers = ParseAnswers(jComplete.Value<Newtonsoft.Json.Linq.JArray>("answers"));
		}

		/// <summary>
		/// Positions 0, 1 and 2 are read back by SlideTextAnswer, SlideSpeechAnswer and
		/// SlideFileAnswer.
		/// </summary>
		public static CompleteElementData PupilSlideAnswer(bool complete, string textAnswer, string speechAnswer, string pictureAnswer)
		{
			return new CompleteElementData(complete, new string[] { textAnswer, speechAnswer, pictureAnswer });
		}

		/// <summary>
		/// Marks the attempt with the single marker answer that IsCardAnswer checks.
		/// </summary>
		public static CompleteElementData CardAnswer(bool complete = true)
		{
			return new CompleteElementData(complete, new [] { CARD_ELEMENT_DATA });
        }

		private string[] ParseAnswers(Newtonsoft.Json.Linq.JArray jAnswers)
		{
			return jAnswers.Select(answer => answer.Value<string>()).ToArray();
		}

		[JsonIgnore]
		public bool Complete { get { return complete; } }
		[SerializeField, JsonProperty] private bool complete;

		[JsonIgnore]
		public string[] Answers { get { return answers; } }
		[SerializeField, JsonProperty] private string[] answers;

		[JsonIgnore]
		public string SlideTextAnswer { get { return answers[0]; } }

		[JsonIgnore]
		public string SlideSpeechAnswer { get { return answers[1]; } }

		[JsonIgnore]
		public string SlideFileAnswer { get { return answers[2]; } }

		/// <summary>
		/// Only the first answer is compared, and an empty array is never a card answer.
		/// </summary>
		public bool IsCardAnswer { get { return answers.Length != 0 && answers[0] == CARD_ELEMENT_DATA; } }

		public override int GetHashCode()
		{
			return complete.GetHashCode() ^ answers.Aggregate(19, (current, attempt) => current * 31 + attempt.GetHashCode());
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			CompleteElementData completeElement = obj as CompleteElementData;
			if (completeElement == null)
				return false;

			bool completeEq = completeElement.complete == complete;
			bool answerEq = completeElement.answers.SequenceEqual(answers);
			return completeEq && answerEq;
		}
	}
}
