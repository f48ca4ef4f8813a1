/*
 * Runs a spoken-answer test: shuffled pictures are shown one at a time while a speech recognizer
 * listens, and the recognized words are matched against expected answers built from the localized
 * Idle strings. Start prepares state and asks for microphone permission; once permission is
 * granted the quest is spoken, then a coroutine cycles through the pictures and starts recognition
 * for each. CheckVoiceAnswer receives recognizer text, adds the words to answers and marks matched
 * entries in correctAnswers. When a picture's match count reaches CorrectImages, that picture is
 * removed and the quest replays, or the test succeeds if none remain. currentQuestion links the
 * shown picture to its testData index and is reset to -1 between pictures so late results are
 * ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static ListExtension;

public class SpeechTest : BaseTest, ISpeechListener
{
    /// <summary>
    /// Seconds, in real time, that each picture stays up in the multi-picture cycle; ShowOneImage
    /// uses seven times this (35 s).
    /// </summary>
    protected const float DELAY_BETWEEN_IMAGES = 5;
    protected const float DELAY_BEFORE_NEXT_IMAGE = 0.5f;
    /// <summary>
    /// Splits one comma/space-separated answer token into the word sequence that must be heard.
    /// </summary>
    protected const char SEPARATOR = '#';

    /// <summary>
    /// Index into testData.Images and the correctAnswers key; -1 means no picture is active and
    /// CheckVoiceAnswer returns early.
    /// </summary>
    protected int currentQuestion = -1;

    protected List<string> imagesForAnswers;
    /// <summary>
    /// Key is the answer index. Each value holds answer options, each a list of required entries.
    /// An entry is a word sequence plus a flag set once it has been heard for the current picture.
    /// </summary>
    protected Dictionary<int, List<List<(List<string> answers, bool findedInSpeech)>>> correctAnswers;

    protected Coroutine showImagesCoroutine;
    FailedSpeechTestControl failedSpeechTestControl;

    /// <summary>
    /// Lowercased words heard for the current picture, accumulated across recognizer callbacks and
    /// passed to Fail/Succeed.
    /// </summary>
    protected List<string> answers;
    /// <summary>
    /// Distinct entries matched for the current picture, compared against
    /// testData.CorrectImages[currentQuestion].
    /// </summary>
    protected int currentPictureRightAnswersCount;

    protected override void OnViewConnected()
    {
        // correctAnswers is rebuilt here so every found flag starts false.
        base.OnViewConnected();
        SetRightAnswers();
        failedSpeechTestControl = new FailedSpeechTestControl();
        answers = new List<string>();
        currentPictureRightAnswersCount = 0;
        currentQuestion = -1;
    }

    public override void Start()
    {
        OnViewConnected();
        SetUpPictures();
        CheckPermissionAndSayQuest();
    }
    /// <summary>
    /// Pausing stops recognition and cancels the picture coroutine; resuming restarts from the
    /// quest instead of the interrupted picture.
    /// </summary>
    public override void Pause(bool pause)
    {
        if (pause)
        {
            StopRecognizeSpeech(CheckVoiceAnswer, RecognizerOnError);
            return;
        }
        SayQuest(BaseMicrophone.HasPermissionMicro);
    }

    protected void CheckPermissionAndSayQuest()
    {
        // SayQuest receives whether permission was granted and either starts the quest or shows
        // the missing-permission view.
        TestController.Instance.RequestPermissionMicro(null, SayQuest);
    }

    protected void SayQuest(bool hasPermission)
    {
        if (hasPermission)
        {
            TestView.Instance.ShowNoHasMicroPermission(false);
            TestView.Instance.ShowErrorSTT(false);
            SayQuestWithDelay();
            return;
        }
        TestView.Instance.ShowNoHasMicroPermission(true);
    }

    protected override void TestViewGridScale()
    {
        TestView.Instance.TestGridScale(1);
    }

    public override void SayQuestWithDelay()
    {
        TestController.Instance.IRAPlaySpeechAfterDelay(testData.Quest, fullListening =>
        {
            // The speech callback can arrive after another test became active; without this check
            // the old test would restart its picture cycle.
            if (TestController.Instance.ActiveTest != this)
				return;
			
            InteractPlayQuestAfterListeningQuest();
            TestView.Instance.ShowAllRecognizeSubtitles(true);
            StartShowImagesCoroutine();
        },
        dataCache =>
        {
            TestView.Instance.DisableAllTestButtons();
        });
    }

    public override void Restart()
    {
        CheckPermissionAndSayQuest();
    }

    /// <summary>
    /// Stops any running cycle first, so two picture coroutines never listen at once.
    /// </summary>
    public override void SayQuest()
    {
        if (showImagesCoroutine != null)
            StopRecognizeSpeech(CheckVoiceAnswer, RecognizerOnError);
        var npc = QuestController.GetNPC("IRA_TEST_SPEAKER");

		npc.Say(testData.Quest, (bool e) =>
		{
			StartShowImagesCoroutine();
		});
    }

    void StartShowImagesCoroutine()
    {
        // A single picture uses the long ShowOneImage wait instead of the per-picture cycle.
        showImagesCoroutine = imagesForAnswers.Count == 1
                            ? TestController.Instance.StartCoroutine(ShowOneImage())
                            : TestController.Instance.StartCoroutine(ShowImagesOneAtTime());
        failedSpeechTestControl.StartControl();
    }

    public override void Finish()
    {
        answers = new List<string>();
        currentPictureRightAnswersCount = 0;
        currentQuestion = -1;
        base.Finish();
        StopRecognizeSpeech(CheckVoiceAnswer, RecognizerOnError);
    }

    protected override void LoadPictures()
    {
        // Copies the list before shuffling so testData.Images keeps its order, which
        // currentQuestion indexes.
        imagesForAnswers = new List<string>(TestData.Images);
        imagesForAnswers.Shuffle();
    }

    protected IEnumerator ShowImagesOneAtTime()
    {
        foreach (var image in imagesForAnswers)
        {
            StartRecognizeSpeech(CheckVoiceAnswer, RecognizerOnError);
            // Maps the shuffled image back to its testData position; with duplicate names
            // FindIndex returns the first.
            currentQuestion = testData.Images.FindIndex(im => im == image);

            TestView.Instance.ClearIds();
            TestView.Instance.ShowImage(image);
 
            yield return new WaitForSecondsRealtime(DELAY_BETWEEN_IMAGES);

            // After the display time, the fail control decides whether the test is lost before the
            // next picture is shown.
            if (failedSpeechTestControl.FailTest())
            {
                Fail(answers);
                yield break;
            }
            StopRecognizeSpeech(CheckVoiceAnswer, RecognizerOnError);

            // Drops words and found flags so the next picture is judged from scratch.
            ResetRememberAnswer();
         
            TestView.Instance.ClearIds();

            TestView.Instance.DisableAllTestButtons();
            string speech = "";
            // An empty string is passed to the recognized-text view between pictures.
            TestView.Instance.ReceiveRecognizedText(ref speech);
            yield return new WaitForSecondsRealtime(DELAY_BEFORE_NEXT_IMAGE);
        }
        // After the last picture the quest is spoken again, which starts another cycle over the
        // remaining images.
        SayQuestWithDelay();
    }

    protected void ResetRememberAnswer()
    {
        answers = new List<string>();
        currentPictureRightAnswersCount = 0;
        currentQuestion = -1;
        SetRightAnswers();
    }

    protected IEnumerator ShowOneImage()
    {
        StartRecognizeSpeech(CheckVoiceAnswer, RecognizerOnError);
        TestView.Instance.ClearIds();
        TestView.Instance.ShowImage(imagesForAnswers[0]);
        currentQuestion = testData.Images.FindIndex(im => im == imagesForAnswers[0]);
        yield return new WaitForSecondsRealtime(DELAY_BETWEEN_IMAGES * 7);
        ResetRememberAnswer();
        StopRecognizeSpeech(CheckVoiceAnswer, RecognizerOnError);
        SayQuestWithDelay();
    }

    public string GetNextRightAnswer()
    {
        // Returns the first not-yet-heard entry of the first option, joined with spaces. Throws if
        // currentQuestion is -1 or that option is fully heard.
        return correctAnswers[currentQuestion].First().First(answer => !answer.findedInSpeech).answers.Aggregate((sequence, element) => sequence + " " + element);
    }

    /// <summary>
    /// Lowercases, splits on commas into options, each option on spaces into entries, each entry on
    /// SEPARATOR into words. Example: "Cat#black dog, bird" gives
    /// [[(["cat","black"],false),(["dog"],false)],[(["bird"],false)]].
    /// </summary>
    public static List<List<(List<string> answers, bool findedInSpeech)>> GetAnswer(string idle)
    {
        return idle.ToLower().Split(',').Select(answerOption => answerOption.Trim().Split(' ').Select(answer => (answer.Split(SEPARATOR).ToList(), false)).ToList()).ToList();
    }

    protected void SetRightAnswers()
    {
        correctAnswers = new Dictionary<int, List<List<(List<string> answers, bool findedInSpeech)>>>(); 
        // Keys follow testData.Idle order, so Idle[i] must describe Images[i] for currentQuestion
        // lookups to match.
        for (int answerIndex = 0; answerIndex < testData.Idle.Count; answerIndex++)
        {
            correctAnswers.Add(answerIndex, GetAnswer(LanguageControl.languagecontrol.GetbyIndex(testData.Idle[answerIndex])));
        }
    }

    protected void RecognizerOnError(string message)
    {
        Debug.Log("Speech test. Recognize error: " + message);
        // The error is classified. Unsupported shows the STT error. NeedRestart replays the quest.
        // CanSkip is ignored. Others are logged. All but CanSkip and NeedRestart then stop
        // recognition on the next frame, outside the recognizer callback.
        var (error, errorDescription) = HandlerRecognizerErrors.DefineErrorRecognizer(message);

        switch (error)
        {
            case HandlerRecognizerErrors.ErrorTypes.Unsupported:
                TestView.Instance.ShowErrorSTT(true);
                Debug.LogError("SpeechTest -> has critical error: " + errorDescription);
                break;
            case HandlerRecognizerErrors.ErrorTypes.NeedRestart:
                Debug.LogError("SpeechTest -> " + errorDescription);
                CoroutineExtension.StartAfterFrame(() =>
                {
                    StopRecognizeSpeech(CheckVoiceAnswer, RecognizerOnError);
                    SayQuestWithDelay();
                }, TestController.Instance);
                return;
            case HandlerRecognizerErrors.ErrorTypes.CanSkip: 
                return;
            default:
                Debug.LogError("SpeechTest -> has not supported recognizer error: " + errorDescription);
                break;
        }
        CoroutineExtension.StartAfterFrame(() =>
        {
            StopRecognizeSpeech(CheckVoiceAnswer, RecognizerOnError);
        }, TestController.Instance);
    }

    protected virtual void CheckVoiceAnswer(string voiceAnswer)
    {
        if (currentQuestion < 0 || string.IsNullOrEmpty(voiceAnswer))
        {
            return;
        }

        // Words are lowercased to match GetAnswer's lowercased entries.
        var voiceRepetitions = voiceAnswer.Split(' ').Select(word => word.ToLower()).ToArray();
        answers.AddRange(voiceRepetitions);

        TestView.Instance.ReceiveRecognizedText(ref voiceAnswer);

        bool HasRight = false;
        int lastPictureRight = currentPictureRightAnswersCount;

        // For every option, collects the positions of entries whose word sequence appears in the
        // accumulated answers. It then flattens them and keeps each position once. Newly matched
        // entries are shown as green subtitles.
        foreach (var index in correctAnswers[currentQuestion].Select(answerForCurrImage => answerForCurrImage.FindAllIndex(ans => 
        {
            var finded = answers.ContainsSubsequence(ans.answers);
            if (finded && !ans.findedInSpeech) TestView.Instance.ShowGreenSubtitles(true, string.Join(" ", ans.answers));
            return finded;
        })).SelectMany(indexes => indexes).Where(index => index > -1).Distinct())
        {
            HasRight = true;
            currentPictureRightAnswersCount++;

            // A matched position is marked heard in every option long enough to have it. If it is
            // already heard in one of them, the earlier increment is undone. Example: position 0
            // heard before gives +1 then -1, so the count does not change.
            foreach (var ans in correctAnswers[currentQuestion].Where(ans => index < ans.Count))
            {
                if (ans[index].findedInSpeech)
                {
                    currentPictureRightAnswersCount--;
                    break;
                }
                ans[index] = (ans[index].answers, true);
            }
        }

        if (HasRight)
        {
            // Matches that were all heard before give no feedback.
            if (lastPictureRight == currentPictureRightAnswersCount) 
                return;
            TestView.Instance.ShowRightOnFirstImageForOneSecond();
            AudioManager.instance.Play("Right answer");

            // The picture is complete: the fail counter resets, listening stops and the image
            // leaves the rotation.
            if (currentPictureRightAnswersCount == testData.CorrectImages[currentQuestion])
            {
                currentPictureRightAnswersCount = 0;
                failedSpeechTestControl.ResetFailCounter();
                StopRecognizeSpeech(CheckVoiceAnswer, RecognizerOnError);

                imagesForAnswers.RemoveAt(imagesForAnswers.FindIndex(im => im == testData.Images[currentQuestion]));

                // Succeed runs only after the right-answer speech finishes; the result state is
                // set first.
                if (imagesForAnswers.Count == 0)
                {
                    testState = new ResultTestState();
                    SayRight(_ =>
                    {
                        Succeed(answers);
                    });
                }
                else
                {
                    ResetRememberAnswer();
                    SayQuestWithDelay();    
                }
            }
        }
        else if (failedSpeechTestControl.FailTest())
        {
            Fail(answers);
        }
    }

    public virtual void StartRecognizeSpeech(Action<string> voiceRecognized, Action<string> onError)
    {
        TestView.Instance.ShowAllRecognizeSubtitles(true);
        TestController.Instance.StartRecognizeSpeech(voiceRecognized, onError);
        TestView.Instance.ShowImagesToChooseHolder(false);
        failedSpeechTestControl.StartControl();
    }

    public void StopRecognizeSpeech(Action<string> voiceRecognized, Action<string> onError)
    {
        // Cancels the picture coroutine and stores the returned reference, so stopping also ends
        // the current cycle.
        showImagesCoroutine = showImagesCoroutine.CancelAndResetLink(TestController.Instance);
        // The fail control is null until OnViewConnected runs.
        failedSpeechTestControl?.StopControl();
        TestController.Instance.StopRecognizeSpeech(voiceRecognized, onError);
    }

	public override void Fail(List<string> answer)
	{
		testState = new ResultTestState();
		TestView.Instance.ShowAllRecognizeSubtitles(false);
		StopRecognizeSpeech(CheckVoiceAnswer, RecognizerOnError);
		SayWrong();
		// Reports a failed result with the words heard for the current picture.
		onDone(new TestResult(false, 1, 1, testData._id, TestResult.Status.Failed, answer));
	}

	protected override void Succeed(List<string> answers)
	{
		onDone(new TestResult(true, 1, 1, testData._id, TestResult.Status.Passed, answers));
	}

	protected override void SayRight(Action<bool> afterSay = null)
	{
		BaseSayRight(fullListening =>
		{
			// afterSay runs before the subtitles are hidden.
			afterSay(fullListening);
			TestView.Instance.ShowAllRecognizeSubtitles(false);
		});
	}

    protected override void SayWrong()
    {
        AudioManager.instance.Play("Wrong answer");
        // Captured now because the field may be reset to -1 before the speech callback runs.
        var currQuestion = this.currentQuestion;
        TestController.Instance.IRAPlaySpeech(TagRepository.Instance.TagById(SPEECH_TEST_AND_NOW_ANSWER_TAG).tags.GetRandomElement(),
                                              (fullListening =>
                                              {
                                                  if (fullListening && currQuestion >= 0)
                                                  {
                                                      // Falls back to the Idle text when Wrong has no
                                                      // entry for the question or that entry is empty.
                                                      // Example: Wrong with 2 items and currQuestion 3
                                                      // plays Idle[3].
                                                      TestController.Instance.IRAPlaySpeech
                                                          (currQuestion >= testData.Wrong.Count ||
                                                           string.IsNullOrEmpty(testData.Wrong[currQuestion])
                                                               ? testData.Idle[currQuestion]
                                                               : testData.Wrong[currQuestion]);
                                                  }
                                              }));
    }

    public override void OnIdle()
    {
        // Idle prompts are skipped while the test is not ready for interaction.
        if (!TestController.Instance.TestReadyToInteract)
            return;
        SayIdle(testData.Quest);
    }
}
