/*
 * Speech-driven sequence test whose pictures start out of order. It uses MisplacedImagesTest,
 * shuffles PlacedImages in ArrangeAnswerPictures, and hides the check button once speech
 * recognition starts. Clicking a placed picture picks it up and voices its alias.
 */
using static SpeechCashe;
using System;
using System.Linq;
using UnityEngine;

public class MisplacedSpeechTest : SequenceSpeechTest
{
	protected override void SetUpPlacedImagesRealization()
    {
        placedImagesTest = new MisplacedImagesTest();
    }

    protected override void ArrangeAnswerPictures()
    {
        placedImagesTest.ShuffelPlacedImage(testData);
    }

    protected override void SetUpButtonAnswer(PlaceForDropTestButton button, bool hidePlaceHolderText, int index)
    {
        base.SetUpButtonAnswer(button, hidePlaceHolderText, index);
        button.SetUpMisplacedObjects();
    }

    protected override void PlacedCorrectImageOnClick(int placePosition)
    {
        string imageAlias = GetAliasImageByPlaceDrop(placePosition);
        TestView.Instance.PickMisplacedElement(placePosition);
        // The voice call gets a check that an element is still picked, meaning
        // DraggableSequenceElement is not -1.
        TryVoiceImage(imageAlias, null, () => TestView.Instance.DraggableSequenceElement != -1);
    }

    public override bool CheckAnswers()
    {
        testState = new ResultTestState();

        // Three outcomes. needFinishTest completes the test and freezes and unlights every drop
        // place. noErrors false only plays the wrong sound, waits again and returns true. noErrors
        // true without finishing says the wrong phrase, hides the lights after the speech length
        // and fails the test.
        var (noErrors, needFinishTest) = testData.CheckSequenceTestAnswers(selected);
        if (needFinishTest)
        {
            FullCorrectAnswers();
            TestView.Instance.GetSequencePlacesForDrop.ToList().ForEach(placeForDrop =>
            {
                placeForDrop.ActiveDragAndClick(false);
                placeForDrop.HideAllLights();
            });
            return true;
        }
        else
        {
            if (!noErrors)
            {
                AudioManager.instance.Play("Wrong answer");
                testState = new WaitAnswerTest();
                return true;
            }
            else
            {
                TestController.Instance.ShutUpNpc();

                BaseSayWrong((SpeechCacheObject obj) => TestView.Instance.DelaySequenceHideAllLights(obj.Length), (_) =>
                    testState = new WaitAnswerTest()
                );

                Fail(selected);
                return false;
            }
        }
    }

    public override void StartRecognizeSpeech(Action<string> voiceRecognized, Action<string> onError)
    {
        TestView.Instance.HideCheckMisplacedAnswerButton();
        base.StartRecognizeSpeech(voiceRecognized, onError);
    }
}
