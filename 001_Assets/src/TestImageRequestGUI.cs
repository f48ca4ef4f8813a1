/*
 * Edits one picture slot of a test being built. It binds a TestImageRequestData to an image, a
 * right-answer toggle, a placed toggle and clear and remove buttons, whose visibility depends on
 * the test type. User actions change the data object in place. They then ask TestRequestManager to
 * rebuild the placed toggles, refresh the lesson button or open the pictures view. In Sequence
 * tests the slot can be dragged, and the drag callbacks report the dragged index and show a
 * pointer on the drop place under the cursor.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Unity.VectorGraphics;

public class TestImageRequestGUI : DataBinded
{
    [SerializeField] private SVGImage testImage;
    [SerializeField] private Toggle answerToggle;
    [SerializeField] private Toggle placedImageToggle;
    [SerializeField] private Button clearButton;
    [SerializeField] private GameObject removeImageFromSequenceBut;
    [SerializeField] private DragObject dragObject;

    private Action hideDragPointer;

    public TestImageRequestData ImageData { get; protected set; }

    public SVGImage Image
    {
        get { return testImage; }
    }

    public override void SetData(object data)
    {
        // Binding null clears ImageData before the early return.
        ImageData = data as TestImageRequestData;
        base.SetData(data);
        if (data == null)
        {
            return;
        }

        // The sprite is set first because SetNewSprite also decides the clear button from the
        // image id.
        SetNewSprite(ImageData.Sprite, ImageData.ImageId, ImageData.IsCustomImage);
        SetAnswerToggleIsOn(ImageData.RightAnswer);
        EnableDragObject();
        ShowAnswerToggle();
        if (ImageData.CurrentTestType == TestData.TestTypes.Sequence)
        {
            // In Sequence tests the placed toggle appears only on images marked as right answers.
            ShowPlacedToggle(ImageData.RightAnswer);
            SetPlacedImage(ImageData.PlacedImage);
            SetPlacedToggleIsOn(ImageData.PlacedImage);
        }
        else
        {
            ShowPlacedToggle(false);
        }
        ShowRemoveImageFromSequence();
        SetDragAction();
    }

    public override void OnClick()
    {
        AudioManager.ClickSound();
        // The slot's ImageIndex tells the manager which picture the pictures view will replace.
        TestRequestManager.Instance.ChangeImageToModify(ImageData.ImageIndex);
        TestRequestManager.Instance.ShowPicturesView();
    }

    public void EnableDragObject()
    {
        dragObject.enabled = ImageData.CurrentTestType == TestData.TestTypes.Sequence;
    }

    public void ShowAnswerToggle()
    {
        // The answer toggle is hidden for the FalseOrTrue and TrueOrFalse types.
        answerToggle.gameObject.SetActive(ImageData.CurrentTestType != TestData.TestTypes.FalseOrTrue &&
                                          ImageData.CurrentTestType != TestData.TestTypes.TrueOrFalse);
    }

    private void ShowPlacedToggle(bool show)
    {
        placedImageToggle.gameObject.SetActive(show);
    }

    //переопределил методы для удобства
    public void ShowPlacedToggle()
    {
        ShowPlacedToggle(true);
    }

    public void HidePlacedToggle()
    {
        ShowPlacedToggle(false);
        SetPlacedImage(false);
        SetPlacedToggleIsOn(false);
    }

    public void ShowRemoveImageFromSequence()
    {
        // Shown only in Sequence tests with more than two images: with 3 images the button shows,
        // with 2 it is hidden.
        removeImageFromSequenceBut.SetActive(ImageData.CurrentTestType == TestData.TestTypes.Sequence &&
                                             TestRequestManager.Instance.TestImages.DataElements.Count > 2);
    }

    public void RemoveImageFromSequence()
    {
        AudioManager.ClickSound();
        // The placed flag and toggle are cleared before the manager removes the picture.
        if (ImageData.PlacedImage)
        {
            SetPlacedToggleIsOn(false);
            SetPlacedImage(false);
        }
        TestRequestManager.Instance.RemovePictureFromSequence(ImageData.ImageIndex);
    }

    public void ChangeRightAnswer()
    {
        AudioManager.ClickSound();
        SetRightAnswer(!ImageData.RightAnswer);
        //если это тест на 2 или 6 картинок то исправл. картинка автомат ставится ноликом и у другой картинки снимается выбор исправл.
        if (TestRequestManager.Instance.testType == TestData.TestTypes.ForPicturesOneRight ||
            TestRequestManager.Instance.testType == TestData.TestTypes.SixPicturesOneRight ||
            TestRequestManager.Instance.testType == TestData.TestTypes.TwoPicturesOneRight)
        {
            // The check reads the manager's testType, not ImageData.CurrentTestType.
            TestRequestManager.Instance.AllAnswerToFalse(ImageData.ImageIndex);
        }
        else if (TestRequestManager.Instance.testType == TestData.TestTypes.Sequence)
        {
            //если поставили на вьюшку исправл. отмену то убираем у нее тоггл который отвечает за первый элемент последовательности
            if (ImageData.RightAnswer == false)
            {
                HidePlacedToggle();
            }
            TestRequestManager.Instance.RebuildPlacedToggles();
        }
        // Lesson button interactivity is refreshed after every answer change, whatever the test
        // type.
        TestRequestManager.Instance.SetInteractableLessonBut();
    }

    public void ChangePlacedImage()
    {
        AudioManager.ClickSound();
        SetPlacedImage(!ImageData.PlacedImage);
        // After the placed flag is flipped, the manager rebuilds all placed toggles.
        TestRequestManager.Instance.RebuildPlacedToggles();
    }

    public void SetRightAnswer(bool rightAnswer)
    {
        ImageData.SetRightAnswer(rightAnswer);
    }

    public void SetPlacedImage(bool placed)
    {
        ImageData.SetPlacedImage(placed);
    }

    //для изменения индекса вьюшки её данных при дропе
    public void SetImageIndex(int imageIndex)
    {
        ImageData.SetImageIndex(imageIndex);
    }

    public void SetAnswerToggleIsOn(bool isOn)
    {
        answerToggle.isOn = isOn;
    }

    public void SetPlacedToggleIsOn(bool isOn)
    {
        placedImageToggle.isOn = isOn;
    }

    public void SetInteractablePlaced(bool interact)
    {
        placedImageToggle.interactable = interact;
    }

    public void SetNewSprite(Sprite sprite, string imageId, bool isCustomImage)
    {
        // ImageData may be null here; the image's sprite is still set, and the clear button then
        // stays hidden.
        ImageData?.SetNewSprite(sprite, imageId, isCustomImage);
        testImage.sprite = sprite;
        SetActiveClearImageButton();
    }

    public void ForceEndDrag()
    {
        dragObject.EndDragForced();
    }

    public void ClearImage()
    {
        AudioManager.ClickSound();
        // Resetting to the manager's default image with an empty id hides the clear button, and
        // the pictures view is then set up again.
        SetNewSprite(TestRequestManager.Instance.DefaultImage, "", false);
        TestRequestManager.Instance.SetInteractableLessonBut();
        TestRequestManager.Instance.SetUpPicturesView();
    }

    private void SetActiveClearImageButton()
    {
        clearButton.gameObject.SetActive(!string.IsNullOrEmpty(ImageData?.ImageId));
    }

    private void SetDragAction()
    {
        if (ImageData.CurrentTestType != TestData.TestTypes.Sequence)
        {
            return;
        }

        // On each bind the drag object is moved back to its start position and its canvas group
        // unblocked before new callbacks are set.
        dragObject.GoToStartPosition();
        dragObject.UnBlockCanvasGroup();
        dragObject.SetStartDragAction(() =>
        {
            TestRequestManager.Instance.SetDraggableElementIndex(ImageData.ImageIndex);
            TestRequestManager.Instance.ChangePlacesForDropsLayer(true); //включаем слой для плацед элементов
        });

        dragObject.SetOnDragAction(eventData =>
        {
            // The pointer from the previous drag move is hidden before the current target is
            // checked, so at most one pointer shows.
            hideDragPointer?.Invoke();
            if (eventData.pointerCurrentRaycast.gameObject == null)
            {
                return;
            }

            var placeForDrop = eventData.pointerCurrentRaycast.gameObject.GetComponent<PlaceForDrop>();
            // Hovering over the slot's own position, or over anything that is not a drop place,
            // shows no pointer.
            if (placeForDrop == null || ImageData.ImageIndex == placeForDrop.PlacePosition)
            {
                return;
            }
            
            placeForDrop.ShowPointer();
            // The closure hides this drop place's pointer and then clears itself, so it runs only
            // once.
            hideDragPointer = () =>
            {
                placeForDrop.HidePointer();
                hideDragPointer = null;
            };
        });
        dragObject.SetEndDragAction(() =>
        {
            hideDragPointer?.Invoke();
            TestRequestManager.Instance.ChangePlacesForDropsLayer(false); //выключаем слой для плацед элементов
            TestRequestManager.Instance.RebuildPlacedToggles();
        });
    }

    /// <summary>
    /// Mutable data for one slot, changed in place by the view. ImageIndex is rewritten whenever
    /// the list order changes.
    /// </summary>
    public class TestImageRequestData
    {
        private string imageId;
        private Sprite sprite;
        private bool rightAnswer;
        private int imageIndex;
        private bool placedImage;
        private TestData.TestTypes currentTestType;
        private bool isCustomImage;

        public string ImageId
        {
            get { return imageId; }
        }

        public Sprite Sprite
        {
            get { return sprite; }
        }

        public bool RightAnswer
        {
            get { return rightAnswer; }
        }

        public bool PlacedImage
        {
            get { return placedImage; }
        }

        public int ImageIndex
        {
            get { return imageIndex; }
        }

        public TestData.TestTypes CurrentTestType
        {
            get { return currentTestType; }
        }

        public bool IsCustomImage => isCustomImage;

        public TestImageRequestData(string imageId, bool isCustomImage, Sprite sprite, bool rightAnswer, int index,
            TestData.TestTypes type, bool placedImage)
        {
            this.imageId = imageId;
            this.isCustomImage = isCustomImage;
            this.sprite = sprite;
            this.rightAnswer = rightAnswer;
            imageIndex = index;
            currentTestType = type;
            this.placedImage = placedImage;
        }

        public void SetRightAnswer(bool right)
        {
            rightAnswer = right;
        }

        public void SetPlacedImage(bool placedImage)
        {
            this.placedImage = placedImage;
        }

        public void SetNewSprite(Sprite newSprite, string imageId, bool isCustomImage)
        {
            this.imageId = imageId;
            sprite = newSprite;
            this.isCustomImage = isCustomImage;
        }

        public void SetCurrentType(TestData.TestTypes type)
        {
            currentTestType = type;
        }

        public void SetImageIndex(int newIndex)
        {
            imageIndex = newIndex;
        }
    }
}
