/*
 * Runs a quest-practice lesson by stepping through the lesson's quest-practice elements and
 * starting each one as a pupil slide or as a test. StartLesson may first wait for the test view
 * and a talking NPC to finish. It then builds test data for every Test and TestRequest element,
 * sets up views and progress, starts the first unattempted element and installs a test-finish
 * callback. That callback reports each result to LessonPlayerController.FinishLessonElement.
 * FinishLessonElement here records the attempt and either moves to the next unattempted element
 * or, after a fact answer, returns to the first unfinished element. allTestDatas links each test
 * to its ObjectsInLesson index.
 */
using UniRx.Async;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;

public class QuestLessonPlayer : BaseLessonPlayer
{
	/// <summary>
	/// Pairs of (index in ObjectsInLesson, test data), rebuilt on each StartLesson and searched by
	/// the current element index in StartElement.
	/// </summary>
	protected List<(int, TestData)> allTestDatas;

	/// <summary>
	/// True when every passed element other than Fact and FactRequest has at least one complete
	/// attempt, so facts never hold the lesson back; with no such elements All gives true.
	/// </summary>
	public override bool CompleteLesson => LessonPlayerController.Instance.PassedElementsLesson.Where((LessonPlayerController.PassedElementData element) => element.Type != "Fact" && element.Type != "FactRequest").All((LessonPlayerController.PassedElementData element) => element.Attempts.Any((LessonPlayerController.CompleteElementData complete) => complete.Complete));

	/// <summary>
	/// async void, so callers cannot await it and do not receive its exceptions.
	/// </summary>
	public override async void StartLesson(CardsAppLessonData cardsAppLessonData, List<LessonPlayerController.PassedElementData> progress)
	{
		// Only when the quest practice view was already shown: a false AwaitStartTest result, from
		// a cancelled wait or one already pending, aborts the start.
		if (LessonPlayerController.Instance.QuestPracticeLessonViewShowed && !await AwaitStartTest())
		{
			return;
		}
		// Must run before StartNextElement, because StartElement finds the current test in
		// allTestDatas.
		FillAllTestDatas(cardsAppLessonData);
		ShowSkipTaskButton();
		LessonPlayerController.Instance.SetLessonLabel();
		LessonPlayerController.Instance.ShowQuestPracticeView(show: true);
		// Passed elements are set up before StartNextElement, which reads their attempt counts to
		// choose the first unattempted element.
		LessonPlayerController.Instance.SetUpPassedElements(cardsAppLessonData, progress);
		LessonPlayerController.Instance.SetUpQuestPracticeFactsView(cardsAppLessonData);
		TestView.Instance.ShowTransparentTestView(show: true);
		StartNextElement();
		LessonPlayerController.Instance.ShowQuestPracticeBar();
		SetFinishTestCallback();
	}

	/// <summary>
	/// Keeps the original object index i for each test; e.g. objects [Fact, Test, PupilSlide,
	/// TestRequest] give entries for 1 and 3.
	/// </summary>
	protected void FillAllTestDatas(CardsAppLessonData cardsAppLessonData)
	{
		allTestDatas = new List<(int, TestData)>();
		for (int i = 0; i < cardsAppLessonData.ObjectsInLesson.Count; i++)
		{
			if (cardsAppLessonData.ObjectsInLesson[i].type == "Test" || cardsAppLessonData.ObjectsInLesson[i].type == "TestRequest")
			{
				allTestDatas.Add((i, CreateTest(cardsAppLessonData.ObjectsInLesson[i])));
			}
		}
	}

	/// <summary>
	/// Tears down both views, clears the playing lesson and passed elements, detaches the NPC click
	/// handler and finally calls CancelTokenizeTasks.
	/// </summary>
	public override void StopLesson()
	{
		TestView.Instance.ShowTransparentTestView(show: false);
		LessonPlayerController.Instance.ShowQuestPracticeView(show: false);
		LessonPlayerController.Instance.SetPlayingLesson(null);
		LessonPlayerController.Instance.ClearPassedElements();
		ContentController.Instance.TestsButtonsControl();
		QuestController.GetNPC("IRA_TEST_SPEAKER").SetOnClickNPC(null);
		CancelTokenizeTasks();
	}

	/// <summary>
	/// Records the result first. A card answer goes to AfterFinishFact. Otherwise the slider
	/// updates and CheckCompleteLessonAndReport always runs; if it returns false and the answer was
	/// right or CheckRemainingAttempts is false, the test resets and the next unattempted element
	/// starts. With CheckRemainingAttempts true here, a wrong answer keeps the same element.
	/// </summary>
	public override void FinishLessonElement(LessonPlayerController.CompleteElementData complete)
	{
		LessonPlayerController.Instance.PassedQuestPracticeElement(complete);
		if (complete.IsCardAnswer)
		{
			AfterFinishFact();
			return;
		}
		LessonPlayerController.Instance.QuestPracticeChangeSliderValue();
		if (!LessonPlayerController.Instance.CheckCompleteLessonAndReport() && (complete.Complete || !CheckRemainingAttempts()))
		{
			TestController.Instance.FinishAndResetCurrentTest();
			StartElement(NextElement(LessonPlayerController.PlayingLesson));
			LessonPlayerController.Instance.QuestPracticeChangeSliderValue();
		}
	}

	protected virtual void AfterFinishFact()
	{
		// First quest-practice index whose element has no attempts or whose last attempt failed;
		// if none matches, List<int>.Find returns 0.
		int elementIndex = LessonPlayerController.PlayingLesson.QuestPracticeElementsIndexes().Find((int index) => LessonPlayerController.Instance.PassedElementsLesson[index].Attempts.Count == 0 || (LessonPlayerController.Instance.PassedElementsLesson[index].Attempts.Count > 0 && !LessonPlayerController.Instance.PassedElementsLesson[index].Attempts.Last().Complete));
		LessonPlayerController.Instance.SetCurrentLessonElement(elementIndex);
		RestartCurrentElement();
	}

	protected override SerializablePicturesData NextElement(CardsAppLessonData cardsAppLessonData)
	{
		// FindIndex gives a position in the index list, which is then mapped back to an
		// ObjectsInLesson index; e.g. indexes [2, 4, 7] with element 2 attempted give position 1,
		// then index 4.
		int num = cardsAppLessonData.QuestPracticeElementsIndexes().FindIndex((int index) => LessonPlayerController.Instance.PassedElementsLesson[index].Attempts.Count == 0);
		num = cardsAppLessonData.QuestPracticeElementsIndexes()[num];
		LessonPlayerController.Instance.SetCurrentLessonElement(num);
		return cardsAppLessonData.ObjectsInLesson[num];
	}

	protected override void StartNextElement()
	{
		StartElement(NextElement(LessonPlayerController.PlayingLesson));
	}

	public void RestartCurrentElement()
	{
		// Replays whatever element CurrentLessonElementIndex points at, as set by NextElement or
		// AfterFinishFact.
		StartElement(LessonPlayerController.PlayingLesson.ObjectsInLesson[LessonPlayerController.Instance.CurrentLessonElementIndex]);
	}

	/// <summary>
	/// A PupilSlide routes NPC clicks to audio help; any other element clears that handler and runs
	/// the test stored under the current index, with a callback that makes the skip-task button
	/// interactable.
	/// </summary>
	protected void StartElement(SerializablePicturesData element)
	{
		if (element.type == "PupilSlide")
		{
			QuestController.GetNPC("IRA_TEST_SPEAKER").SetOnClickNPC(PupilSlideManager.Instance.OnClickIRAAudioHelp);
			LessonPlayerController.Instance.ShowMainQuestPracticeElement(pupilSlide: true);
		}
		else
		{
			QuestController.GetNPC("IRA_TEST_SPEAKER").SetOnClickNPC(null);
			LessonPlayerController.Instance.ShowMainQuestPracticeElement(pupilSlide: false);
			TestController.Instance.TestByAvailableTests(allTestDatas.Find(((int, TestData) data) => data.Item1 == LessonPlayerController.Instance.CurrentLessonElementIndex).Item2, delegate
			{
				LessonPlayerController.Instance.SetInteractableSkipTaskButton(interactable: true);
			});
		}
	}

	/// <summary>
	/// Test elements come from the repository by id. TestRequest elements are cast to the typed
	/// form and built into a new TestData from the filtered id, the first sound or "", images,
	/// right answers and placed images. A null result falls back to the unknown test for the
	/// element id.
	/// </summary>
	protected TestData CreateTest(SerializablePicturesData elementData)
	{
		TestData testData;
		if (elementData.type == "Test")
		{
			testData = TestsRepository.Instance.GetTestById(elementData._id);
		}
		else
		{
			SerializablePicturesData<TestRequestData> testRequest = (SerializablePicturesData<TestRequestData>)elementData;
			string requestId = testRequest._id;
			// Passed by ref, so requestId may be replaced by the filtered value used below.
			LessonElementRequestManager<SerializablePicturesData<TestRequestData>>.CheckMicroAndFilterRequestId(ref requestId);
			string sound = (testRequest.sounds != null && testRequest.sounds.Count > 0) ? testRequest.sounds[0] : "";
			testData = new TestData(requestId, testRequest.Entity.testType, testRequest.label, sound, testRequest.images, testRequest.Entity.rightAnswers, "TestRequest", testRequest.Entity.placedImages, "");
		}
		return testData ?? TestsRepository.Instance.GetUnknownTest(elementData._id);
	}

	protected virtual void SetFinishTestCallback()
	{
		// Turns each TestResult into CompleteElementData (passed flag and answer array); once the
		// test view is hidden it unregisters itself before reporting, so later results are not
		// routed here.
		TestController.Instance.SetFromLessonCallback(delegate(TestResult complete)
		{
			if (!TestView.Instance.TestsIsShowed)
			{
				TestController.Instance.SetFromLessonCallback(null);
			}
			LessonPlayerController.Instance.FinishLessonElement(new LessonPlayerController.CompleteElementData(complete.passed, complete.answer.ToArray()));
		});
	}

	/// <summary>
	/// Subclass hook; true here means a wrong answer alone never ends the element.
	/// </summary>
	protected virtual bool CheckRemainingAttempts()
	{
		return true;
	}

	/// <summary>
	/// Subclass hook; false here lets AwaitStartTest wait while the test view is shown.
	/// </summary>
	protected virtual bool CheckSkipTask()
	{
		return false;
	}

	/// <summary>
	/// Returns true when the lesson may start. A wait already pending gives false at once; a skip
	/// or a hidden test view gives true at once. Otherwise it waits 1000 ms, then repeats 500 ms
	/// waits while the NPC talks, returning false if DelayOrCancelling does.
	/// </summary>
	private async UniTask<bool> AwaitStartTest()
	{
		if (cancellationTokenSource != null || CheckSkipTask() || !TestView.Instance.TestsIsShowed)
		{
			return cancellationTokenSource == null;
		}
		cancellationTokenSource = new CancellationTokenSource();
		bool delayed = await UniTaskExtension.DelayOrCancelling(1000, cancellationTokenSource);
		if (delayed)
		{
			while (delayed && QuestController.GetNPC("IRA_TEST_SPEAKER").IsTalkingNow)
			{
				delayed = await UniTaskExtension.DelayOrCancelling(500, cancellationTokenSource);
			}
		}
		// Cleared so that a later call can start its own wait.
		cancellationTokenSource = null;
		return delayed;
	}

	public override void Report()
	{
		base.Report();
		CancelTokenizeTasks();
		// Runs after the base report, then cancels pending waits and resets the running test.
		TestController.Instance.FinishAndResetCurrentTest();
	}

	protected virtual void ShowSkipTaskButton()
	{
		LessonPlayerController.Instance.SetActiveSkipTaskButton(show: false);
	}
}
