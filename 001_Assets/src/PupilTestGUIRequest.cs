/*
 * On click, installs the finish callback, hides the player UI and asks TestRequestManager to play
 * the test. SetImages fills each image slot from the picture cache, or loads a PNG lesson picture
 * when the cached entry has no sprite.
 */
using UniRx.Async;
using UnityEngine;

public class PupilTestGUIRequest : PlayerElementTestGUIRequest
{
    public override void OnClick()
    {
        SetFinishTestCallback();
        LessonPlayerController.Instance.HidePlayerUI(true);
        TestRequestManager.Instance.PupilPlayTestRequest(CreateElementTestData);
    }

    public override void SetImages()
    {
        for (int i = 0; i < ElementWithPosition.ElementData.images.Count; i++)
        {
            // Copied per iteration so each async callback writes to its own slot.
            int index = i;
            var request = ElementWithPosition;

            void ShowImage(Sprite sprite)
            {
                // The element captured at request time is compared with the current one, so a late
                // load is dropped after the view has moved to another element.
                if (request != ElementWithPosition)
                {
                    return;
                }
                images[index].sprite = sprite;
                images[index].gameObject.SetActive(true);
            }

            PictureRepository.Instance.TryGetAndPut(ElementWithPosition.ElementData.images[index], PictureRepository.GetFactPicturePath(ElementWithPosition.ElementData.images[index]), async cachedPicture =>
            {
                if (cachedPicture.sprite != null)
                {
                    ShowImage(cachedPicture.sprite);
                    return;
                }
                // The fallback load uses the file name with its extension changed to PNG.
                var sprite = await PictureRepository.Instance.GetLessonPicture(PictureRepository.ChangeExtensionToPNG(request.ElementData.images[index]), images[index]);
                ShowImage(sprite.sprite);
            }, images[index]);
        }
    }

    /// <summary>
    /// A failed result leaves the callback installed, so the next attempt reports through it too.
    /// </summary>
    protected override void SetFinishTestCallback()
    {
        TestController.Instance.SetFromLessonCallback(complete =>
        {
            if (complete.passed)
            {
                TestController.Instance.SetFromLessonCallback(null);
                TestView.Instance.ShowTestView(false);
            }
            if (!TestView.Instance.TestsIsShowed)
                LessonPlayerController.Instance.HidePlayerUI(false);
            LessonPlayerController.Instance.FinishLessonElement(new LessonPlayerController.CompleteElementData(complete.passed, complete.answer.ToArray()));
        });
    }
}
