/*
 * Runs one test whose concrete class is picked at runtime from the test data's type name.
 * CreateAndStart builds the instance and caches its speeches, then Start sets up the view, lays
 * out shuffled images and speaks the quest. Clicks toggle image ids in the shared selected list.
 * CheckAnswers compares that list with the test data, speaks the right or wrong line and reports a
 * TestResult through onDone. testState drives ReadyToInteract and moves from init to waiting, then
 * to result or not purchased.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BaseTest
{
    protected TestData testData;
    protected Action<TestResult> onDone;
    protected ITestState testState;
    protected List<string> selected;
    protected const string SPEECH_TEST_AND_NOW_ANSWER_TAG = "and_now_answer";
    protected const string SHOT_RIGHT_SPEECH = "shot_right_speech";
    public bool ReadyToInteract {get {return testState.ReadyToInteract;}}

    public TestData TestData => testData;

    public List<string> Selected => selected; 
    public bool ContainsInSelected(string image) => selected.Contains(image);
    public string Quest
    {
        get
        {
            // Request tests (dlc "TestRequest") use their id as the quest, while all others use
            // the filtered quest text.
            return testData.dlc == "TestRequest" ? testData._id : testData.QuestAfterFilter();
        }
    }

    public static BaseTest Create(TestData data, Action<TestResult> onDone, Component owner)
    {
        // data.type must name a type in the owner's assembly that derives from BaseTest and has a
        // parameterless constructor. Otherwise the creation or the cast throws.
        var instance = (BaseTest)Activator.CreateInstance(owner.GetType().Assembly.GetType(data.type));
        instance.testState = new InitTestState();
        instance.testData = data;
        instance.onDone = onDone;
        // The list starts empty, and AddSequenceSelectedImage only overwrites existing slots, so
        // it logs an error here until entries have been added.
        instance.selected = new List<string>();
        return instance;
    } 
    public static BaseTest CreateAndStart(TestData data, Action<TestResult> onDone, Component owner)
    {
        BaseTest test = Create(data, onDone, owner);
        test.CachingSpeeches();
        test.Start();
        return test;
    }
    protected void CachingSpeeches()
    {
        List<string> speeches = new List<string>() {testData.Quest};
        speeches.AddRange(testData.Wrong);
        speeches.AddRange(testData.Idle);
        speeches.Add(testData.Right);
        QuestController.GetNPC("IRA_TEST_SPEAKER").CachingSpeeches(speeches);
    }

    protected virtual void OnViewConnected()
    {
        TestView.Instance.SetUp(this);
    }

    public virtual void SetUpPictures()
    {
        TestView.Instance.ClearIds();
        TestView.Instance.DisableAllTestButtons();
        // Entering WaitAnswerTest here is what lets a Restart accept input again after a result
        // state.
        testState = new WaitAnswerTest();
        LoadPictures();
        TestViewGridScale();
    }

    protected virtual void LoadPictures()
    {
        var newTestImages = new List<string>(TestData.Images);
        // A copy is shuffled so that TestData.Images keeps its order. Each image is shown with the
        // total count so the view can size the grid.
        newTestImages.Shuffle();
        foreach (var image in newTestImages)
        {
            TestView.Instance.ShowImage(image, TestData.Images.Count);
        }
    }

    protected virtual void TestViewGridScale()
    {
        TestView.Instance.TestGridScale(testData.Images.Count);
    }

    //start test
    public virtual void Start()
    {
        OnViewConnected();
        SetUpPictures();
        SayQuestWithDelay();
    }

    public virtual void Restart()
    {
        SetUpPictures();
        SayQuestWithDelay();
    }


    public virtual void Fail(List<string> answers)
    {
        // Pass and fail results share a count of 1 and a score of 1f. Only the pass flag and the
        // status differ.
        onDone(new TestResult(false, 1, 1f, testData._id, TestResult.Status.Failed, answers));
    }

    protected virtual void Succeed(List<string> answers)
    {
        onDone(new TestResult(true, 1, 1f, testData._id, TestResult.Status.Passed, answers));
    }
    public void UnPurchaseThisTest()
    {
        testState = new TestNotPurchasedState();
        TestView.Instance.SetUp(this, false);
    }

    protected void ClearSelected()
    {
        selected.Clear();
    }
    public void AddSelectedImage(string image)
    {
        selected.Add(image);
    }

    public void AddSequenceSelectedImage(string image, int placePosition)
    {
        // Valid positions run from 0 to Count-1. Anything else is logged and ignored, not thrown.
        if (selected.Count <= placePosition || placePosition < 0)
        {
            Debug.LogError("Critical error!!! Place position image in sequence test invalid!!!");
            return;
        }
        
        selected[placePosition] = image;
    }
    public void RemoveFromSelectedImage(string image)
    {
        selected.Remove(image);
    }

    public void NullifyInvalidSelectedImage(int position)
    {
        if (selected.Count <= position || position < 0)
        {
            Debug.LogError("Critical error!!! Position image in sequence test invalid!!!");
            return;
        }
        
        // Emptying the slot instead of removing it keeps every later position at its index.
        selected[position] = string.Empty;
    }

    /// <summary>
    /// True/false tests store their single answer as "0" or "1", replacing any earlier choice.
    /// </summary>
    public void ChooseAnswerEqualFalse()
    {
        ClearSelected();
        AddSelectedImage("0");
    }

    public void ChooseAnswerEqualTrue()
    {
        ClearSelected();
        AddSelectedImage("1");
    }

    public virtual void OnClickButtonTestAction(string imageId)
    {
        SelectImage(imageId);
    }

    protected void SelectImage(string imageId)
    {
        // A second click on the same id removes it, so this path never adds duplicates.
        if (!selected.Contains(imageId))
        {
            AddSelectedImage(imageId);
        }
        else
        {
            RemoveFromSelectedImage(imageId);
        }
    }

    public virtual void Finish()
    {
    }

    public virtual void Pause(bool pause)
    {
        // Resuming repeats the quest. Pausing does nothing at this level.
        if (!pause) 
            SayQuestWithDelay();
    }

    public virtual void SayQuestWithDelay()
    {
        // Tests that are not purchased stay silent unless they are request tests.
        if (TestController.Instance.TestNotPurchased(testData) && testData.dlc != "TestRequest")
            return;

        // Play-quest is enabled only after the quest speech finishes or is cut off. The test sound
        // follows only if the speech was heard in full.
        TestController.Instance.IRAPlaySpeechAfterDelay(testData.Quest, fullListening =>
        {
            InteractPlayQuestAfterListeningQuest();
            if (fullListening) 
                PlayOrDownloadSound();
        });
        // The 35 s idle timer restarts every time the quest or an idle line is spoken.
        TestController.Instance.OnIdle(35f);
    }

    protected virtual void InteractPlayQuestAfterListeningQuest()
    {
        TestView.Instance.SetInteractablePlayQuest(true);
    }

    public virtual void SayQuest()
    {
        QuestController.GetNPC("IRA_TEST_SPEAKER").Say(testData.Quest, fullListening =>
        {
            if (fullListening)
                PlayOrDownloadSound();
        });
        TestController.Instance.OnIdle(35f);
    }

    public virtual void OnIdle()
    {
        if (TestController.Instance.TestReadyToInteract)
            SayIdle(testData.Idle.GetRandomElement());
    }
    public virtual bool CheckAnswers()
    {
        // The state switches to result before any speech, so ReadyToInteract reflects that state
        // for the whole reply.
        testState = new ResultTestState();
        
        if (testData.CheckAnswers(selected))
        {
            // On success, Succeed runs from the speech callback with the live selected list. A
            // failure is reported at once.
            SayRight(_ => Succeed(selected));
            return true;
        }
        var answers = new List<string>(selected);
        SayWrong();
        // Fail runs right after SayWrong, which has already cleared selected, so the reported
        // answers come from a copy taken beforehand.
        Fail(answers);
        return false;
    }

    protected void SayIdle(string id)
    {
        TestController.Instance.IRAPlaySpeechAfterDelay(id, (fullListening) =>
        {
            if (fullListening) PlayOrDownloadSound();
        });
        TestController.Instance.OnIdle(35f);
    }

    protected virtual void SayRight(Action<bool> afterSay = null)
    {
        TestView.Instance.ShowRight();
        BaseSayRight(afterSay);
    }

    protected virtual void SayWrong()
    {
        TestView.Instance.ShowWrong();
        // The lights are hidden after a delay equal to the wrong speech's length, which is known
        // only once its clip is ready.
        BaseSayWrong(obj => TestView.Instance.DelayHideAllLights(obj.Length), null);
        ClearSelected();
    }

    protected void BaseSayRight(Action<bool> afterSay)
    {
        AudioManager.instance.Play("Right answer");
        var rightSpeech = string.IsNullOrEmpty(testData.Right) ? TagRepository.Instance.TagById("testRightSpeech").tags.GetRandomElement() : testData.Right;
        TestController.Instance.IRAPlaySpeech(rightSpeech, afterSay);
    }

    protected void BaseSayWrong(Action<SpeechCashe.SpeechCacheObject> beforeSay, Action<bool> afterSay)
    {
        AudioManager.instance.Play("Wrong answer");
        // The tag phrase is used when Wrong is empty or every entry in it is empty.
        var wrongSpeech = testData.Wrong.Count <= 0 || !testData.Wrong.Exists(speech => !string.IsNullOrEmpty(speech)) ?
            TagRepository.Instance.TagById("testWrongSpeech").tags.GetRandomElement() : testData.Wrong.GetRandomElement();
        TestController.Instance.IRAPlaySpeech(wrongSpeech, afterSay, beforeSay);
    }

    #region PlaySounds

    protected void PlayOrDownloadSound()
    {
        if (string.IsNullOrEmpty(testData.Sound))
        {
            return;
        }

        // If PlaySound throws AudioClipMissedException, the sound is fetched through
        // FactsController, with PlaySound as the callback that runs once it arrives.
        try
        {
            PlaySound();
        }
        catch (AudioClipMissedException)
        {
            Debug.Log($"Try download test sound");
            FactsController.GetSoundResource(testData.Sound, PlaySound);
        }
    }

    protected void PlaySound()
    {
        // Cached clips are keyed by the sound name without its extension.
        SpeechCashe.speechCashe.Play(PictureRepository.RemoveExtension(testData.Sound));
    }

    #endregion
}
