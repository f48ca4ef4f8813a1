/*
 * A drop slot in a sequence test. It shows either a numbered placeholder or the image placed in
 * it. It accepts a dragged or click-selected sequence button and checks it against the active
 * test, lighting green or red for three seconds. Once misplaced objects are set up, a slot's own
 * image can be dragged onto another slot, and the two images are swapped with both positions
 * recorded. TestView holds the dragged element index, and this code resets it to -1 after every
 * placement.
 */
using System;
using System.Collections;
using System.Globalization;
using Unity.VectorGraphics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PlaceForDropTestButton : PlaceForDrop
{
    [SerializeField] private SequenceTestImageDragObject dragAnswer;
    [SerializeField] private MisplacedTestButtonPlaceForDrop misplacedButtonPlaceForDrop;
    [SerializeField] private GameObject mainObject;
    [SerializeField] private GameObject placeHolder;
    [SerializeField] private Button correctImageHolder;
    [SerializeField] private SVGImage correctImage;
    [SerializeField] private Button correctImageButton;
    [SerializeField] private Text placeHolderText;
    [SerializeField] private Blink greenLight;
    [SerializeField] private Blink redLight;

    /// <summary>
    /// Id of the image currently shown in the slot; the drag object receives it as its payload.
    /// </summary>
    private string imageId;
    /// <summary>
    /// Receives this slot's placePosition when the shown image is clicked.
    /// </summary>
    private Action<int> correctImageOnClick;

    /// <summary>
    /// Requires the drag object to be enabled and the misplaced drop target to be an existing Unity
    /// object.
    /// </summary>
    public override bool IsActive => dragAnswer.enabled && misplacedButtonPlaceForDrop;
    /// <summary>
    /// Empty string while no sprite is loaded.
    /// </summary>
    public string SpriteName => correctImage.sprite == null ? "" : correctImage.sprite.name;
    public string AliasImage { get; private set; }

    public override void OnDrop(PointerEventData eventData)
    {
        if (eventData.pointerDrag == null)
            return;

        CheckCorrectSequenceAnswer();
    }

    public virtual void OnClick()
    {
        // Clicks act only while TestView holds a selected element index of 0 or more.
        if (TestView.Instance.DraggableSequenceElement <= -1)
            return;

        CheckCorrectSequenceAnswer();
    }

    public void CorrectImageOnClick()
    {
        correctImageOnClick?.Invoke(placePosition);
    }

    /// <summary>
    /// A position of -1 or lower hides all content. The label shows viewPosition + 1 (viewPosition
    /// 0 gives "1"). The image appears only when content is shown and image is non-empty. The place
    /// position becomes viewPosition, not position.
    /// </summary>
    public void SetUp(int position, int viewPosition, string image, string aliasImage, Action<int> correctImageOnClick)
    {
        SetImageId(image);

        AliasImage = aliasImage;

        bool needToShowContent = position > -1;

        placeHolderText.text = (viewPosition + 1).ToString(CultureInfo.InvariantCulture);
        this.correctImageOnClick = correctImageOnClick;
        ShowMainObject(needToShowContent);
        ShowPlaceHolder(needToShowContent);
        ShowCorrectImage(needToShowContent && !string.IsNullOrEmpty(image), image, aliasImage);
        SetPlacePosition(viewPosition);

        HideAllLights();
        HidePointer();
    }

    public void SetUpMisplacedObjects()
    {
        // Gives the misplaced drop target this slot's position and the swap check as its drop
        // action, so dropping a slot image here swaps the two.
        ActiveDragAndClick(true);
        misplacedButtonPlaceForDrop.SetPlacePosition(placePosition);
        misplacedButtonPlaceForDrop.SetOnDropAction(CheckCorrectMisplacedSequenceAnswer);
        SetDragActions();
    }

    protected void ActiveButtons(bool active)
    {
        correctImageHolder.enabled = active;
        correctImageButton.enabled = active;
    }

    protected void ActiveDrag(bool active)
    {
        if (active)
        {
            dragAnswer.Enable();
            misplacedButtonPlaceForDrop.Enable();
        }
        else
        {
            dragAnswer.Disable();
            misplacedButtonPlaceForDrop.Disable();
        }
    }

    public void ActiveWithoutDrag()
    {
        ActiveButtons(true);
        ActiveDrag(false);
    }

    public void ActiveDragAndClick(bool active)
    {
        if (active)
        {
            ActiveButtons(true);
            ActiveDrag(true);
        }
        else
        {
            ActiveButtons(false);
            ActiveDrag(false);
        }
    }

    private void SetImageId(string imageId)
    {
        this.imageId = imageId;
    }

    public void ResetButtonState()
    {
        HidePointer();
        HideAllLights();
        dragAnswer.ResetDrag();
    }

    private void SetDragActions()
    {
        // Starting a drag clears lights and any picked misplaced element, then records this slot
        // as the dragged index.
        dragAnswer.SetDragActions(imageId, () =>
        {
            HideAllLights();
            TestView.Instance.ResetPickedMisplacedElement();
            TestView.Instance.SetDraggableElementIndex(placePosition);
        });
    }

    public void ShowMainObject(bool show)
    {
        mainObject.SetActive(show);
    }

    public void ShowPlaceHolder(bool show)
    {
        placeHolder.SetActive(show);
    }

    public void EnablePlaceHolderText(bool show)
    {
        placeHolderText.enabled = show;
    }

    public void CheckCorrectSequenceAnswer()
    {
        var seqButton = TestView.Instance.GetDraggableSequenceTestButton;
        // Null means no sequence button is being dragged or selected.
        if (seqButton == null)
            return;

        // The selection is recorded first so the check below sees it.
        TestController.Instance.ActiveTest.AddSequenceSelectedImage(seqButton.id, placePosition);

        if (TestController.Instance.UnConditionalCheckAnswers())
        {
            BlinkGreenLight();

            ShowCorrectImage(true, seqButton.id, seqButton.AliasImage);

            //hide button lights
            seqButton.HideLights();
            // StartCoroutine needs an active object; an inactive slot clears its lights
            // immediately instead of after the delay.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(HideLightsIEnumerator(3f));
            }
            else
            {
                HideAllLights();
            }

            //hide button after success
            seqButton.ShowTestButton(false);
        }
        else
        {
            // Slot and button both turn red, and both clear after three seconds.
            BlinkRedLight();

            //change color drop position
            seqButton.RedLight();

            StartCoroutine(seqButton.HideLightsIEnumerator(3f));
            StartCoroutine(HideLightsIEnumerator(3f));
        }

        HidePointer();
        // Clearing the index to -1 makes further clicks ignored until a new element is picked.
        TestView.Instance.SetDraggableElementIndex(-1);
    }

    public void CheckCorrectMisplacedSequenceAnswer()
    {
        var draggableButton = TestView.Instance.GetDraggableSequencePlaceForDrop;
        if (draggableButton == null)
            return;

        // Both slots' ids and aliases are captured before either is overwritten. Dragging slot A
        // onto slot B records A's image at B's position and B's image at A's, then each slot shows
        // the other's picture and alias.
        var draggableImageId = imageId;
        var draggableImageImageId = draggableButton.imageId;
        var draggableImageAliasImage = draggableButton.AliasImage;
        var destinationAliasImage = AliasImage;
        TestController.Instance.ActiveTest.AddSequenceSelectedImage(draggableImageImageId, placePosition);
        TestController.Instance.ActiveTest.AddSequenceSelectedImage(draggableImageId, draggableButton.PlacePosition);

        ShowCorrectImage(true, draggableImageImageId, draggableImageAliasImage);
        draggableButton.ShowCorrectImage(true, draggableImageId, destinationAliasImage);
        HidePointer();
        TestView.Instance.SetDraggableElementIndex(-1);
    }

    public void ShowCorrectImage(bool show, string image, string aliasImage)
    {
        // The number label hides while an image is shown. The alias updates even when hiding.
        EnablePlaceHolderText(!show);
        correctImageHolder.gameObject.SetActive(show);
        AliasImage = aliasImage;
        if (show)
        {
            SetImageId(image);
            // A cached sprite is used directly. Otherwise the picture is fetched as a lesson
            // picture under its PNG name and assigned when the fetch completes.
            PictureRepository.Instance.TryGetAndPut(image, PictureRepository.GetFactPicturePath(image), async (PictureRepository.PictureCacheObject cachedPicture) =>
            {
                if (cachedPicture.sprite)
                {
                    UpdatePictureCacheObjectState(cachedPicture);
                }
                else
                {
                    var picture = await PictureRepository.Instance.GetLessonPicture(PictureRepository.ChangeExtensionToPNG(image), correctImage);
                    UpdatePictureCacheObjectState(picture);
                }
            }, correctImage);

            void UpdatePictureCacheObjectState(PictureRepository.PictureCacheObject cachedObj)
            {
                correctImage.sprite = cachedObj.sprite;
            }
        }
    }

    public void BlinkGreenLight()
    {
        greenLight.Show();
        redLight.Hide();
    }

    public void BlinkRedLight()
    {
        greenLight.Hide();
        redLight.Show();
    }

    public void HideAllLights()
    {
        redLight.Hide();
        greenLight.Hide();
    }

    /// <summary>
    /// Toggles only the green light's active state and leaves the red light alone, unlike
    /// BlinkGreenLight.
    /// </summary>
    public void GreenLight(bool active = true)
    {
        greenLight.SetActive(active);
    }

    public IEnumerator HideLightsIEnumerator(float delay)
    {
        yield return new CustomWaitForSecondsRealtime(delay);
        HideAllLights();
    }
}
