/*
 * Runs a sequence test, in which images are dropped into ordered slots. Start fills in the
 * placed-images helper and the horizontal GUI, which subclasses can replace. It then builds
 * aliases and speeches, connects the view, lays out the pictures and may say the quest.
 * LoadPictures shows the unplaced images in shuffled order and fills the drop slots, pre-filling
 * any slot whose correct image is already placed. CheckAnswers passes the selection to
 * CheckSequenceTestAnswers. Success speaks and reports a pass, an error fails the test, and any
 * other outcome keeps waiting for more answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class Sequence : BaseTest
{
    protected IHasPlacedImagesTest placedImagesTest;
    protected ISequenceGUIType sequenceGUIType;

    /// <summary>
    /// Maps an image alias to the phrase spoken for it; the base class leaves it unset and
    /// subclasses fill it in PrepareImagesSpeeches.
    /// </summary>
    protected Dictionary<string, string> imagesSpeeches;
    /// <summary>
    /// Holds one alias per entry of TestData.Images at the same index; a repeated image id gets a
    /// numbered suffix, so every alias is unique.
    /// </summary>
    protected List<string> imagesAlias;

    protected override void OnViewConnected()
    {
        TestView.Instance.SetUpSequenceTest(this);

        sequenceGUIType.SetUpGUI(testData);
        placedImagesTest.SetUpGUI();
    }

    /// <summary>
    /// The order matters: aliases must exist before PrepareImagesSpeeches and LoadPictures index
    /// into imagesAlias.
    /// </summary>
    public override void Start()
    {
        SetUpPlacedImagesRealization();
        SetUpSequenceGUIRealization();

        CreateAliases();
        PrepareImagesSpeeches();

        OnViewConnected();

        SetUpPictures();
        
        PrepareSayQuest();
    }

    protected virtual void PrepareSayQuest()
    {
        if (TestView.Instance.SequenceGUIShowed)
        {
            SayQuestWithDelay();
        }
    }

    public override void Restart()
    {
        SayQuestWithDelay();
    }

    protected virtual void SetUpPlacedImagesRealization()
    {
        placedImagesTest = new PlacedImagesTest();
    }

    protected virtual void SetUpSequenceGUIRealization()
    {
        sequenceGUIType = new HorizontalGUISequenceGUI();
    }

    public override void SetUpPictures()
    {
        // Clears any dragged element (-1) before the pictures are laid out again.
        TestView.Instance.SetDraggableElementIndex(-1);
        base.SetUpPictures();
    }

    protected override void LoadPictures()
    {
        // Tracks which entries of testData.Images have been handled, so duplicate ids each map to
        // a distinct index.
        List<(string Id, bool IsPlaced)> images =
            testData.Images.Select(img => (img, false)).ToList();

        List<(string Id, int Position)> imagesToShuffle =
            testData.Images.Select((img, index) => (img, index)).ToList();

        List<int> placedIndexes = new List<int>(testData.PlacedImages);

        imagesToShuffle.Shuffle();

        foreach (var imageInTest in imagesToShuffle)
        {
            // Takes the first unhandled entry with the same id, so for duplicates the indices are
            // used up in order.
            int currImageIndex =
                images.FindIndex(image => image.Id == imageInTest.Id && !image.IsPlaced);

            // Remove succeeds only when this index is in PlacedImages and removes one occurrence;
            // placed images stay out of the picking area, and the rest are shown under the alias
            // of their original position.
            bool imageIsPlaced = placedIndexes.Remove(currImageIndex);

            if (imageIsPlaced)
            {
                images[currImageIndex] = (images[currImageIndex].Id, true);
            }
            else
            {
                images[currImageIndex] = (images[currImageIndex].Id, true);
                string alias = imagesAlias[imageInTest.Position];
                TestView.Instance.ShowSequenceImage(currImageIndex, imageInTest.Id, alias);
            }
        }

        SetUpSequencePlacesAnswers();

        // Selected gets one empty entry per slot that expects an image; when no empty entry is
        // left, the picking area is hidden.
        if (!Selected.Contains(string.Empty))
        {
            TestView.Instance.ShowImagesToChooseHolder(false);
        }
    }

    /// <summary>
    /// Slots within CorrectImages expect an image, and a slot whose correct image is already placed
    /// is pre-filled with that image and alias and recorded as selected at its index; slots beyond
    /// CorrectImages get -1 and no click action.
    /// </summary>
    protected virtual void SetUpButtonAnswer(PlaceForDropTestButton button, bool hidePlaceHolderText, int index)
    {
        if (this.TestData.CorrectImages.Count > index)
        {
            AddSelectedImage("");
            if (this.TestData.PlacedImages.Contains(this.TestData.CorrectImages[index]))
            {
                string image = placedImagesTest.GetPlacedImage(index, testData);
                string alias = imagesAlias[(placedImagesTest.GetPlacedIndex(index, testData))];

                button.SetUp(this.TestData.CorrectImages[index], index, image, alias, PlacedCorrectImageOnClick);
                AddSequenceSelectedImage(image, index);
            }
            else
            {
                button.SetUp(this.TestData.CorrectImages[index], index, string.Empty, string.Empty, PlacedCorrectImageOnClick);
            }
        }
        else
        {
            button.SetUp(-1, index, string.Empty, string.Empty, null);
        }

        button.EnablePlaceHolderText(!hidePlaceHolderText);
        button.ActiveWithoutDrag();
    }

    /// <summary>
    /// Empty hook; it runs before the slots are set up so an override can rearrange the placed
    /// images first.
    /// </summary>
    protected virtual void ArrangeAnswerPictures()
    {

    }

    protected virtual void SetUpSequencePlacesAnswers()
    {
        ArrangeAnswerPictures();

        bool hidePlaceHolderText = this.TestData.HideSequencePlaceHolderText();
        PlaceForDropTestButton[] sequencePlacesForDrop = TestView.Instance.GetSequencePlacesForDrop;

        for (int i = 0; i < sequencePlacesForDrop.Length; i++)
        {
            SetUpButtonAnswer(sequencePlacesForDrop[i], hidePlaceHolderText, i);
        }
    }

    public override void Finish()
    {
        TestView.Instance.ResetPickedMisplacedElement();
        TestView.Instance.HideSequenceGUI();
        base.Finish();
        // Resets to waiting only after base.Finish has run.
        testState = new WaitAnswerTest();
    }

    public override void SayQuestWithDelay()
    {
        // Item2 is the success flag; if the sequence is already solved, the selection is cleared
        // and the test starts over instead of asking the quest.
        if (testData.CheckSequenceTestAnswers(selected).Item2)
        {
            ClearSelected();
            Start();
        }
        else
        {
            base.SayQuestWithDelay();
        }
    }

    protected override void InteractPlayQuestAfterListeningQuest()
    {
        TestView.Instance.SetInteractablePlayQuestSequence(true);
    }

    public override bool CheckAnswers()
    {
        // The result state holds while the answer is evaluated, and it goes back to waiting unless
        // the sequence succeeded.
        testState = new ResultTestState();

        (bool hasError, bool isSucceed) = testData.CheckSequenceTestAnswers(selected);

        if (isSucceed)
        {
            TestController.Instance.ShutUpNpc();
            SayRight(_ => Succeed(selected));
            return true;
        }

        testState = new WaitAnswerTest();

        if (hasError)
        {
            TestController.Instance.ShutUpNpc();
            SayWrong();
            Fail(selected);
            return false;
        }

        // Neither an error nor success means the sequence so far is correct but incomplete, so a
        // sound plays and the answer counts as accepted.
        AudioManager.instance.Play("Artifact Indoor");

        return true;
    }

    protected override void Succeed(List<string> imageIds)
    {
        TestView.Instance.ShowGoToSequenceTest(false);
        // Reports a passed result with 1 of 1, carrying the chosen image ids.
        onDone(new TestResult(
            true,
            1,
            1,
            testData._id,
            TestResult.Status.Passed,
            imageIds));
    }

    public override void Fail(List<string> answers)
    {
        TestView.Instance.ShowGoToSequenceTest(false);
        base.Fail(answers);
    }

    protected override void SayRight(Action<bool> afterSay = null)
    {
        BaseSayRight(fullListening =>
        {
            // afterSay is called without a null check, so callers pass an action.
            afterSay(fullListening);
            TestView.Instance.HideSequenceGUI();
        });
    }

    protected override void SayWrong()
    {
        BaseSayWrong(obj =>
        {
            // The lights are hidden after a delay based on the length of the array passed in.
            TestView.Instance.DelaySequenceHideAllLights(obj.Length);
        }, (_) =>
        {
            testState = new WaitAnswerTest();
        });
    }

    /// <summary>
    /// Example: Images [cat, dog, cat, cat] gives aliases [cat, dog, cat_2, cat_3], because the
    /// first occurrence keeps the bare id and later ones get their running count.
    /// </summary>
    protected void CreateAliases()
    {
        imagesAlias = new List<string>();

        List<(string, int)> imageRepeates = new List<(string, int)>();
        
        for (int i = 0; i < TestData.Images.Count; i++)
        {
            string image = TestData.Images[i];
            if (imageRepeates.Any(element => element.Item1 == image))
            {
                int repeatIndex = imageRepeates.FindIndex(element => element.Item1 == image);
                var repeat = imageRepeates[repeatIndex];
                // The tuple is a value type, so the copy is changed and then written back into the
                // list.
                repeat.Item2++;
                imageRepeates[repeatIndex] = repeat;
                imagesAlias.Add(string.Format("{0}_{1}", image, repeat.Item2));
            }
            else
            {
                imageRepeates.Add((image, 1));
                imagesAlias.Add(image);
            }
        }
    }

    protected virtual void PrepareImagesSpeeches()
    {
    }

    protected virtual void PlacedCorrectImageOnClick(int placePosition)
    {
    }

    /// <summary>
    /// First throws if no slot has this position.
    /// </summary>
    protected string GetAliasImageByPlaceDrop(int placePosition)
    {
        PlaceForDropTestButton place = TestView.Instance.GetSequencePlacesForDrop
            .First(button => button.PlacePosition == placePosition);

        string alias = place.AliasImage;

        return alias;
    }

    /// <summary>
    /// Returns false without speaking while the speaker NPC is talking or when the extra condition
    /// fails; otherwise it looks up the speech by alias, and the dictionary indexer throws for an
    /// unknown alias.
    /// </summary>
    protected bool TryVoiceImage(string image, Action<bool> afterSay,
        Func<bool> additionalCondition = null)
    {
        TestView testView = TestView.Instance;
        NPC iraNpc = QuestController.GetNPC("IRA_TEST_SPEAKER");

        if (iraNpc.IsTalkingNow || (additionalCondition != null && !additionalCondition()))
        {
            return false;
        }

        string speech = imagesSpeeches[image];

        iraNpc.Say(speech, afterSay);
        return true;
    }

    public override void OnClickButtonTestAction(string imageId)
    {
        
    }
}
