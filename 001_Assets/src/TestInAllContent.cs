/*
 * Shows a test as a card in the all-content list. The card holds the quest text, tooltips and one
 * thumbnail per test image, loaded through PictureRepository. A marker shows when the current
 * lesson already contains the test. AddToLesson wraps the test into SerializablePicturesData typed
 * "Test", using its first tag or an empty string.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.VectorGraphics;

public class TestInAllContent : CardInAllContent
{
    [SerializeField] private GameObject imagesHolder;
    [SerializeField] protected List<SVGImage> images;

    public TestData testData { get; protected set; }

    public override void SetData(object data)
    {
        // The window is shown or hidden before the null check, so null data hides it and leaves
        // the previous testData in place.
        ShowDataWindow(data != null);
        if (data == null)
        {
            return;
        }

        testData = data as TestData;
        SetInteractAddToLesson();
        SetToolTipsTexts();
        // All images are hidden first so slots from a previous test don't stay visible when this
        // test has fewer images.
        DisableAllImages();
        SetImage();
        SetFactText();
        ShowInLessonMarker(CardsAppLessonsController.Instance.CurrentLesson.ContainsTestInLesson(testData));
    }

    protected override void EnableContent(bool enable)
    {
        imagesHolder.SetActive(enable);
        contentText.enabled = enable;
    }

    public override void SetImage()
    {
        // The images list needs at least as many entries as testData.Images, since images[i] is
        // indexed directly.
        for (var i = 0; i < testData.Images.Count; i++)
        {
            // The loop index is copied so each callback uses its own slot.
            var imageIndex = i;
            PictureRepository.Instance.TryGetAndPut(testData.Images[i], PictureRepository.GetFactPicturePath(testData.Images[i]),
                cachedPicture =>
                {
                    // Content is turned on only inside the callback for the last index.
                    if (imageIndex == testData.Images.Count - 1)
                    {
                        EnableContent(true);
                    }

                    images[imageIndex].sprite = cachedPicture.sprite;
                    images[imageIndex].gameObject.SetActive(true);
                }, images[i]);
        }
    }

    protected void DisableAllImages()
    {
        foreach (var image in images)
        {
            image.gameObject.SetActive(false);
        }
    }

    protected override void SetToolTipsTexts()
    {
        toolTipSpeech.SetCardNameToToolTip(testData.QuestAfterFilter());
        toolTipFactName.SetCardNameToToolTip(testData.LabelAfterFilter());
    }

    protected override void SetFactText()
    {
        var tempText = testData.QuestAfterFilter();
        // Text over 100 characters is cut: a 150-character quest shows its first 100 plus "..."
        // and turns the speech tooltip on.
        if (tempText.Length > 100)
        {
            contentText.text = tempText.Substring(0, 100) + "...";
            toolTipSpeech.enabled = true;
        }
        else
        {
            contentText.text = tempText;
            toolTipSpeech.enabled = false;
        }
    }
    
    public override void AddToLesson()
    {
        ShowInLessonMarker(true);
        CardsAppLessonsController.Instance.AddElementToLesson(new SerializablePicturesData(testData._id, 
                                                                                           "Test", 
                                                                                           testData.Tags.Count > 0 ? testData.Tags[0] : "",
                                                                                           testData.Images,
                                                                                           null,
                                                                                           null));
        AllCardsContentController.Instance.UpdateAddToLessonButs();
    }

    public override void PlaySpeech()
    {
        // Other NPCs are silenced before the speaker reads the full quest.
        QuestController.ShutUpEveryoneNPC();
        QuestController.GetNPC("IRA_TEST_SPEAKER").Say(testData.Quest);
    }
}
