/*
 * Extends the sequence test with speech recognition. After the quest is heard in full and the
 * sequence is solved, it listens to the microphone and matches the recognized words against
 * expected phrases. The expected phrases come from the localization of the last Idle entry. A
 * final speech phase is needed when Idle has more entries than there are images. Recognized words
 * pile up in answers until StopRecognizeSpeech clears them. Matched phrases are marked found, and
 * the test succeeds once the first phrase list is covered, while FailedSpeechTestControl decides
 * when misses fail it. Recognizer errors either show an error and stop, restart the quest, or are
 * ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SequenceSpeechTest : Sequence, ISpeechListener, IPausable
{
    protected const string PLACED_PICTURE_RANDOM = "placed picture random";
    private const string SPEECH_SEQUENCE_SAY = "speech_sequence_say";
    
    protected List<string> answers;
    /// <summary>
    /// Nested lists of expected phrases, each phrase a word list with a found flag; progress is
    /// measured against the count of the first inner list.
    /// </summary>
    protected List<List<(List<string> correctAnswers, bool found)>> correctAnswers;
    /// <summary>
    /// Counts the distinct phrase indices found so far; reset by Finish.
    /// </summary>
    protected int currentPictureRightAnswersCount;
    protected bool needSayFinalSpeech;

    private FailedSpeechTestControl failedSpeechTestControl;

    public bool IsExecuting { get; private set; }
    public bool IsPaused { get; private set; }

    public string GetNextRightAnswer()
    {
        // Joins with spaces the words of the first unfound phrase in the first list; First throws
        // once every phrase there is found.
        return correctAnswers.First().First(answer => !answer.found).correctAnswers.Aggregate((e, sequence) => e += " " + sequence);
    }

    protected override void OnViewConnected()
    {
        base.OnViewConnected();
        correctAnswers = SpeechTest.GetAnswer(testData.Idle.Last().GetLocalization());
        // Idle holds one speech per image (see PrepareImagesSpeeches), so an extra entry means a
        // final spoken answer is expected.
        needSayFinalSpeech = testData.Idle.Count > testData.Images.Count;
        failedSpeechTestControl = new FailedSpeechTestControl();
        answers = new List<string>();
        currentPictureRightAnswersCount = 0;
        TestView.Instance.SetUpSequenceSTT(needSayFinalSpeech);
    }

    protected override void PrepareSayQuest()
    {
        if (TestView.Instance.SequenceGUIShowed)
        {
            CheckPermissionAndSayQuest();
        }
    }

    protected override void ArrangeAnswerPictures()
    {
        // The tag check lowercases Require, so it ignores case.
        if (testData.Require.ToLower().Contains(PLACED_PICTURE_RANDOM))
        {
            placedImagesTest.ShuffelPlacedImage(testData);
        }
    }

    public override void Finish()
    {
        answers = new List<string>();
        currentPictureRightAnswersCount = 0;
        base.Finish();
        failedSpeechTestControl?.StopControl();
        StopRecognizeSpeech(CheckVoiceAnswer, RecognizerOnError);
    }

    public override void Pause(bool pause)
    {
        if (pause)
        {
            StopRecognizeSpeech(CheckVoiceAnswer, RecognizerOnError);
        }
        else
        {
            if (TestView.Instance.SequenceGUIShowed)
            {
                // On resume, the quest is asked again only if the microphone permission is
                // granted; otherwise the no-permission notice is shown.
                SayQuestWithDelay(BaseMicrophone.HasPermissionMicro);
            }
        }
    }

    public override void SayQuest()
    {
        StopRecognizeSpeech(CheckVoiceAnswer, RecognizerOnError);
        QuestController.GetNPC("IRA_TEST_SPEAKER").Say(testData.Quest, AfterSayQuest);
    }

    public override void SayQuestWithDelay()
    {
        QuestController.ShutUpEveryoneNPC();
        StopRecognizeSpeech(CheckVoiceAnswer, RecognizerOnError);
        TestController.Instance.IRAPlaySpeechAfterDelay(testData.Quest, fullListening =>
        {
            // Drops the callback if another test has become active while the speech played.
            if(TestController.Instance.ActiveTest != this) return;
            InteractPlayQuestAfterListeningQuest();
            AfterSayQuest(fullListening);
        });
    }

    private void AfterSayQuest(bool fullListening)
    {
        // Listening starts only when the quest was heard in full and the sequence is already
        // solved.
        if (fullListening && testData.CheckSequenceTestAnswers(selected).Item2)
        {
            StartRecognizeSpeech(CheckVoiceAnswer, RecognizerOnError);
        }
    }

    protected void CheckPermissionAndSayQuest()
    {
        TestController.Instance.RequestPermissionMicro(null, SayQuestWithDelay);
    }

    protected void SayQuestWithDelay(bool hasPermission)
    {
        if (hasPermission)
        {
            TestView.Instance.ShowNoHasMicroPermissionSequence(false);
            TestView.Instance.ShowErrorSequenceSTT(false);
            SayQuestWithDelay();
        }
        else
        {
            TestView.Instance.ShowNoHasMicroPermissionSequence(true);
        }
    }

    protected void FullCorrectAnswers()
    {
        TestController.Instance.ShutUpNpc();
        AudioManager.instance.Play("Artifact Indoor");

        // Without a final speech, a correct order is enough to succeed; otherwise a random prompt
        // plays and listening starts after it is heard in full.
        if (!needSayFinalSpeech)
        {
            Succeed(answers);
            return;
        }
        
        TestController.Instance.IRAPlaySpeechAfterDelay(TagRepository.Instance.TagById(SPEECH_SEQUENCE_SAY).tags.GetRandomElement(), fullListening =>
        {
            testState = new WaitAnswerTest();

            if (fullListening)
            {
                StartRecognizeSpeech(CheckVoiceAnswer, RecognizerOnError);
            }
        });
    }

    public override bool CheckAnswers()
    {
        testState = new ResultTestState();

        (bool hasError, bool isSucceed) = testData.CheckSequenceTestAnswers(selected);

        if (isSucceed)
        {
            FullCorrectAnswers();
            return true;
        }

        // Partial but error-free progress plays a sound and keeps waiting.
        if (!hasError)
        {
            AudioManager.instance.Play("Artifact Indoor");
            testState = new WaitAnswerTest();
            return true;
        }

        TestController.Instance.ShutUpNpc();
        base.SayWrong();
        Fail(selected);
        return false;
    }

    protected virtual void CheckVoiceAnswer(string voiceAnswer)
    {
        if (string.IsNullOrEmpty(voiceAnswer)) return;

        // The words are lowercased and appended to answers, which build up across results until
        // StopRecognizeSpeech clears them.
        string[] receivedVoiceAnswers = voiceAnswer.Split(' ').Select(word => word.ToLower()).ToArray();

        answers.AddRange(receivedVoiceAnswers);
        TestView.Instance.ReceiveRecognizedText(ref voiceAnswer);

        bool hasRightAnswers = false;
        int startRightAnswersCount = currentPictureRightAnswersCount;

        // Collects the distinct phrase indices matched in any inner list, and each such index
        // raises the count once.
        foreach (int index in correctAnswers
            .Select(answerForCurrImage => answerForCurrImage.FindAllIndex(ans =>
            {
                // Matching runs on all the accumulated words, so a phrase split across two
                // recognizer results can still match.
                bool isRightAnswer = answers.ContainsSubsequence(ans.correctAnswers);

                if(isRightAnswer && !ans.found) TestView.Instance.ShowGreenSubtitles(true, String.Join(" ", ans.correctAnswers));
                
                return isRightAnswer;
            }))
            .SelectMany(indexes => indexes)
            .Where(index => index > -1)
            .Distinct())
        {
            hasRightAnswers = true;
            currentPictureRightAnswersCount++;

            // Marks the index as found in every list long enough to hold it; if the first such
            // list already had it found, the increment is undone. Example: with 2 phrases, phrase
            // 0 gives count 1, then phrase 1 gives count 2, which succeeds; repeating phrase 0
            // leaves the count unchanged.
            foreach (var answerForCurrImage in correctAnswers
                .Where(ans => index < ans.Count))
            {
                if (answerForCurrImage[index].found)
                {
                    currentPictureRightAnswersCount--;
                    break;
                }

                answerForCurrImage[index] = (answerForCurrImage[index].correctAnswers, true);
            }
        }

        if (hasRightAnswers)
        {
            // Keeps listening when nothing new was found or fewer phrases than the first list
            // holds are found.
            if (startRightAnswersCount == currentPictureRightAnswersCount ||
                currentPictureRightAnswersCount < correctAnswers.First().Count)
            {
                return;
            }

            StopRecognizeSpeech(CheckVoiceAnswer, RecognizerOnError);

            Succeed(answers);
        }
        else if (failedSpeechTestControl.FailTest())
        {
            StopRecognizeSpeech(CheckVoiceAnswer, RecognizerOnError);

            SayWrong();
            Fail(answers);

        }
        
    }

    protected override void Succeed(List<string> imageIds)
    {
        // The result state is set before speaking, and base.Succeed reports only after the
        // right-answer speech.
        testState = new ResultTestState();
        SayRight(fullListening =>
        {
            base.Succeed(imageIds);
        });
    }

    public virtual void StartRecognizeSpeech(Action<string> voiceRecognized, Action<string> onError)
    {
        IsExecuting = true;
        TestView.Instance.ShowAllRecognizeSubtitles(true);
        TestController.Instance.StartRecognizeSpeech(voiceRecognized, onError);
        TestView.Instance.ShowImagesToChooseHolder(false);
        failedSpeechTestControl.StartControl();
    }

    public void Resume()
    {
        IsPaused = false;
        TestController.Instance.Resume();
    }

    public void Pause()
    {
        IsPaused = true;
        TestController.Instance.Pause();
    }

    public void StopRecognizeSpeech(Action<string> voiceRecognized, Action<string> onError)
    {
        IsExecuting = false;
        // Stopping also drops the collected words and resets the fail counter, so each listening
        // session starts fresh.
        answers = new List<string>();
        failedSpeechTestControl.ResetFailCounter();
        failedSpeechTestControl.StopControl();
        TestController.Instance.StopRecognizeSpeech(voiceRecognized, onError);
    }

    protected void RecognizerOnError(string message)
    {
        Debug.Log("Speech test. Recognize error: " + message);
        (HandlerRecognizerErrors.ErrorTypes errorType, string errorMessage) handle = 
            HandlerRecognizerErrors.DefineErrorRecognizer(message);
        
        switch (handle.errorType)
        {
            case HandlerRecognizerErrors.ErrorTypes.Unsupported:
                TestView.Instance.ShowErrorSequenceSTT(true);
                Debug.LogError($"SequenceSpeechTest -> has critical error: {handle.errorMessage}");
                // The stop is deferred to the next frame on TestController rather than run inside
                // the error callback.
                CoroutineExtension.StartAfterFrame(() => StopRecognizeSpeech(CheckVoiceAnswer, RecognizerOnError), TestController.Instance);
                break;
            case HandlerRecognizerErrors.ErrorTypes.NeedRestart:
                Debug.LogError($"SequenceSpeechTest -> {handle.errorMessage}");
                CoroutineExtension.StartAfterFrame(SayQuestWithDelay, TestController.Instance);
                break;
            case HandlerRecognizerErrors.ErrorTypes.CanSkip:
                break;
            default:
                Debug.LogError($"SequenceSpeechTest -> has not supported recognizer error: {handle.errorMessage}");
                CoroutineExtension.StartAfterFrame(() => StopRecognizeSpeech(CheckVoiceAnswer, RecognizerOnError), TestController.Instance);
                break;
        }
    }

    public override void Fail(List<string> answer)
    {
        testState = new ResultTestState();
        TestView.Instance.ShowAllRecognizeSubtitles(false);
        base.Fail(answer);
    }

    protected override void SayRight(Action<bool> afterSay = null)
    {
        BaseSayRight(fullListening =>
        {
            afterSay(fullListening);
            TestView.Instance.HideSequenceGUI();
            TestView.Instance.ShowAllRecognizeSubtitles(false);
        });
    }
    /// <summary>
    /// Plays the wrong sound and a random prompt, then repeats the last Idle entry only if the
    /// prompt was heard in full.
    /// </summary>
    protected override void SayWrong()
    {
        AudioManager.instance.Play("Wrong answer");
        TestController.Instance.IRAPlaySpeech(
            TagRepository.Instance.TagById(SPEECH_TEST_AND_NOW_ANSWER_TAG).tags.GetRandomElement(), fullListening =>
            {
                if (fullListening)
                {
                    TestController.Instance.IRAPlaySpeech(testData.Idle.Last());
                }
            });
    }
    protected override void PrepareImagesSpeeches()
    {
        // Keyed by alias, so duplicate images still get their own speech; Idle entries pair with
        // images by index.
        imagesSpeeches = new Dictionary<string, string>();

        for (int i = 0; i < TestData.Images.Count; i++)
        {
            string imageAlias = imagesAlias[i];
            imagesSpeeches.Add(imageAlias, TestData.Idle[i]);
        }
    }

    protected override void PlacedCorrectImageOnClick(int placePosition)
    {
        string imageTarget = GetAliasImageByPlaceDrop(placePosition);

        // While listening, recognition is paused for the image speech and resumed when it ends.
        if (IsExecuting)
        {
            Pause();
            TryVoiceImage(imageTarget, _ => Resume());
        }
        else
        {
            TryVoiceImage(imageTarget, null);
        }
    }

    public override void OnClickButtonTestAction(string imageId)
    {
        // Speaks the image only while some element is being dragged (index above -1).
        TryVoiceImage(imageId, null, () => TestView.Instance.DraggableSequenceElement > -1);
    }

    public override void OnIdle()
    {
        if(TestController.Instance.TestReadyToInteract)
            SayIdle(testData.Quest);
    }
}
