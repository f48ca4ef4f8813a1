/*
 * Editor controller for the "test" lesson element. It keeps the current test type, a row of image
 * slots held in the testImages view, and the test name, and turns them into a
 * SerializablePicturesData<TestRequestData> for the base request manager. SetUpEditorWindow sets
 * the type first and then builds the slots, because slot counts, right-answer defaults and
 * placeholders all read testType. Type changes, sequence add, remove and drag all go back through
 * the same refresh helpers: add button, drop places, placed toggles and the interactable buttons.
 * Validation covers name length, question length, filled images and at least one right answer, and
 * it gates both the play button and saving. Tests are started through TestController, with
 * one-shot TestView event subscriptions that restore the editor or unmute audio afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Singleton editor manager whose generic argument fixes the payload carried by the base class's
/// request data to TestRequestData, holding the test type, right-answer indexes and placed-image
/// indexes.
/// </summary>
public class TestRequestManager : LessonElementRequestManager<SerializablePicturesData<TestRequestData>>
{
    [Header("Editor")] [SerializeField] protected InputField testNameTextField;
    [SerializeField] protected TestRequestImagesView testImages;

    [SerializeField] protected GameObject chooseTestTypeWindow;
    [SerializeField] protected GameObject addPictureToSequence;
    [SerializeField] protected GameObject addPictureToSequencePlaces;

    [SerializeField] protected GameObject placesForDrop;
    /// <summary>
    /// One drop target per possible sequence slot. SetUpPlacesForDrop activates the first N of
    /// them, where N is the number of data elements, so slots beyond this list's length get no drop
    /// target.
    /// </summary>
    [SerializeField] protected List<PlaceForDropSequenceTestImage> placesForDropElements;
    [SerializeField] protected Canvas placesForDropsCanvas;

    /// <summary>
    /// Sorting order of the drop canvas as read in Start. ChangePlacesForDropsLayer either raises
    /// the canvas two above this value or restores it.
    /// </summary>
    private int startForDropsLayer;

    [SerializeField] protected Text currentTestTypeText;

    [SerializeField] protected Text testQuestPlaceHolder;
    [SerializeField] protected Text testElementsText;
    /// <summary>
    /// Lazily filled cache of type-to-placeholder-key pairs, built on the first read of
    /// CurrentQuestPlaceHolderText. Nothing in this class clears it, so later tag changes are not
    /// picked up.
    /// </summary>
    private readonly List<QuestPlaceHolder> questPlaceHoldersText = new List<QuestPlaceHolder>();

    /// <summary>
    /// Localization keys resolved through LanguageControl.GetbyIndex. TestTypeName maps each enum
    /// value to one of these.
    /// </summary>
    private const string TWO_PICTURES_ONE_RIGHT = "interface_label_874";
    private const string FOR_PICTURES_ONE_RIGHT = "interface_label_414";
    private const string SIX_PICTURES_ONE_RIGHT = "interface_label_415";

    private const string FOR_PICTURES_ANY_RIGHT = "interface_label_416";
    private const string SIX_PICTURES_ANY_RIGHT = "interface_label_417";
    private const string FOR_PICTURES_REMOVE_WRONG = "interface_label_418";
    private const string SIX_PICTURES_REMOVE_WRONG = "interface_label_419";

    private const string TRUE_FALSE = "interface_label_858";
    private const string FALSE_TRUE = "interface_label_859";
    private const string SEQUENCE = "interface_label_864";

    private const string RIGHT_NOW_TEST = "interface_label_907";
    private const string SOUND_TEST = "interface_label_908";
    private const string SPEECH_TEST = "interface_label_909";
    private const string SEQUENCE_SPEECH_TEST = "interface_label_910";
    private const string COMBO_TEST = "interface_label_921";
    private const string EXAMPLE_TEST = "interface_label_922";

    private const string VERICAL_SEQUENCE = "interface_label_923";
    private const string ALL_TYPES = "interface_label_906";

    private const string MISPLACED_TEST = "interface_label_979";
    private const string MISPLACED_SPEECH_TEST = "interface_label_981";

    /// <summary>
    /// Keys for the caption above the image row, chosen by SetTestElementsText: one for true/false
    /// types, one for Sequence, and one for everything else.
    /// </summary>
    private const string TEST_ELEMENTS_TEXT_SEQUENCE = "interface_label_871";
    private const string TEST_ELEMENTS_TEXT = "interface_label_421";
    private const string TEST_ELEMENTS_TEXT_TRUE_FALSE = "interface_label_872";

    /// <summary>
    /// Parsed by name with Enum.TryParse when a new, empty request is opened, so it must match an
    /// enum member's name exactly.
    /// </summary>
    private const string DEFAULT_TEST_TYPE = "ForPicturesOneRight";

    public static TestRequestManager Instance { get; private set; }

    // Хранение индекса выбранной текстуры
    public int SelectToModifyImage { get; private set; }
    public TestRequestImagesView TestImages => testImages;

    /// <summary>
    /// Slot counts per test family, used by CalculateteImagesByTestType.
    /// </summary>
    private const int TEST_TWO_ELEMENTS = 2, TEST_FOUR_ELEMENTS = 4, TEST_SIX_ELEMENTS = 6, TEST_ONE_ELEMENTS = 1;
    /// <summary>
    /// Sequence size limits. MAX_SEQUENCE_COUNT hides the add-picture controls once six slots
    /// exist.
    /// </summary>
    public const int MIN_SEQUENCE_COUNT = 2;
    public const int MAX_SEQUENCE_COUNT = 6;
    /// <summary>
    /// The minimum of 5 applies to both the test name and the question text. The name is capped at
    /// 50 and the question at 200 characters.
    /// </summary>
    protected const int MIN_QUANTITY_SYMBOLS = 5;
    protected const int MAX_QUANTITY_SYMBOLS_TEST_NAME = 50;
    protected const int MAX_QUANTITY_SYMBOLS_TEST_QUEST = 200;
    /// <summary>
    /// Tag id whose entries are comma-separated strings of the form "EnumName,labelKey".
    /// </summary>
    private const string TAG_PLACEHOLDER = "testRequestPlaceholder";

    protected string TestName
    {
        get { return testNameTextField.text; }
    }

    /// <summary>
    /// Image ids of every slot with non-null data, in view order. Slots with an empty id still
    /// contribute "". For example, slots with ids a, "", b give ["a", "", "b"].
    /// </summary>
    protected override List<string> RequestImages
    {
        get
        {
            Func<TestImageRequestGUI, bool> notEmptyElement = element => element.ImageData != null;
            var testImages = this.testImages.ViewElementsDownCast;
            return testImages.Where(notEmptyElement).Select(image => image.ImageData.ImageId).ToList();
        }
    }

    /// <summary>
    /// Same traversal as RequestImages, but only ids flagged as custom images, so it is a subset of
    /// that list.
    /// </summary>
    protected override List<string> RequestCustomImages
    {
        get
        {
            Func<TestImageRequestGUI, bool> notEmptyElement = element => element.ImageData != null;

            var testImages = this.testImages.ViewElementsDownCast;
            return testImages.Where(notEmptyElement).Where(image => image.ImageData.IsCustomImage)
                .Select(image => image.ImageData.ImageId).ToList();
        }
    }

    /// <summary>
    /// Right answers are reported by each slot's stored ImageIndex, not by its position in the
    /// view, so they stay correct only while ImageIndex matches the slot order.
    /// </summary>
    protected List<int> currentRightAnswers
    {
        get
        {
            Func<TestImageRequestGUI, bool> notEmptyElement = element => element.ImageData != null;
            Func<TestImageRequestGUI, bool> rightElements = element => element.ImageData.RightAnswer;

            var testImages = this.testImages.ViewElementsDownCast;
            return testImages.Where(notEmptyElement).Where(rightElements).Select(image => image.ImageData.ImageIndex)
                .ToList();
        }
    }

    /// <summary>
    /// Placed images are reported by position among the non-null slots, not by ImageIndex. For
    /// example, with slots [A, null, B] and B placed, the result is [1], not 2.
    /// </summary>
    protected List<int> currentPlacedImages
    {
        get
        {
            var result = new List<int>();
            Func<TestImageRequestGUI, bool> notEmptyElement = element => element.ImageData != null;
            var testImages = this.testImages.ViewElementsDownCast.Where(notEmptyElement).ToArray();
            for (int i = 0; i < testImages.Length; i++)
            {
                if (testImages[i].ImageData.PlacedImage)
                {
                    result.Add(i);
                }
            }

            return result;
        }
    }


    /// <summary>
    /// Changed only through SetCurrentPlayerType, which also updates the on-screen type label.
    /// </summary>
    public TestData.TestTypes testType { get; private set; }

    /// <summary>
    /// True only when every filled slot has a non-empty image id and at least one of them is marked
    /// right. With no filled slots, Any returns false, so the check fails.
    /// </summary>
    public bool CheckTestImages
    {
        get
        {
            var filledTestImages = testImages.ViewElementsDownCast.Where(IsNotEmptyImage).ToArray();
            return NotEmptyTestImages(filledTestImages) && HasRightAnswer(filledTestImages);
        }
    }

    private static bool IsNotEmptyImage(TestImageRequestGUI gui) => gui.ImageData != null;

    private bool NotEmptyTestImages(IEnumerable<TestImageRequestGUI> testImages)
    {
        // Negated Any: a single slot with an empty id makes this false.
        return !testImages.Any(gui => string.IsNullOrEmpty(gui.ImageData.ImageId));
    }

    private bool HasRightAnswer(IEnumerable<TestImageRequestGUI> testImages)
    {
        return testImages.Any(gui => gui.ImageData.RightAnswer);
    }

    /// <summary>
    /// Parses the tag strings once into QuestPlaceHolder pairs, skipping entries whose first part
    /// is not a valid enum name or that have no comma. For example, "Sequence,key" becomes
    /// (Sequence, "key"). First throws InvalidOperationException when no pair matches the current
    /// testType, and the matched key is then localized.
    /// </summary>
    protected string CurrentQuestPlaceHolderText
    {
        get
        {
            var tags = TagRepository.Instance.TagById(TAG_PLACEHOLDER).tags;
            var tagsSeparated = tags.Select(tag => tag.Split(','));
            // The cache is filled only while empty, so if no tag entry parses, the tags are
            // reparsed on every read.
            if (questPlaceHoldersText.Count == 0)
            {
                foreach (var tag in tagsSeparated)
                {
                    if (Enum.TryParse(tag[0], out TestData.TestTypes type))
                    {
                        if (tag.Length > 1)
                        {
                            questPlaceHoldersText.Add(new QuestPlaceHolder(type, tag[1]));
                        }
                    }
                }
            }

            QuestPlaceHolder textByType =
                questPlaceHoldersText.First(placeHolder => placeHolder.testType == testType);
            return LanguageControl.languagecontrol.GetbyIndex(textByType.textPlaceHolder);
        }
    }

    private void SetQuestPlaceHolderText() => testQuestPlaceHolder.text = CurrentQuestPlaceHolderText;

    /// <summary>
    /// Bounds for the question text, which the base class checks via CheckMinQuantitySymbols; the
    /// name has its own limits further down.
    /// </summary>
    protected override int minQuantitySymbols => MIN_QUANTITY_SYMBOLS;
    protected override int maxQuantitySymbols => MAX_QUANTITY_SYMBOLS_TEST_QUEST;
    protected override string requestType => "TestRequest";

    /// <summary>
    /// The request is complete only when the id, the name length and the images all pass.
    /// </summary>
    public override bool CheckAllComponentsRequest =>
        CheckRequestIdIntoLimits && CheckTestNameIntoLimits && CheckTestImages;

    /// <summary>
    /// Builds a fresh object on each read, so right answers and placed images reflect the slots at
    /// that moment.
    /// </summary>
    protected override SerializablePicturesData<TestRequestData> RequestData =>
        new SerializablePicturesData<TestRequestData>(createRequestId, requestType, TestName,
            RequestImages, RequestCustomImages, RequestSounds,
            new TestRequestData(testType.ToString(), currentRightAnswers, currentPlacedImages));

    public SerializablePicturesData<TestRequestData> GetRequestData => RequestData;

    /// <summary>
    /// Collects candidate pictures for the picker from the custom images on disk and/or the
    /// pictures used in facts and tests, depending on the settings. Any id already in a slot is
    /// excluded. The HashSet removes ids that appear in more than one source.
    /// </summary>
    protected override HashSet<string> GetAvailableImages()
    {
        var pictures = new HashSet<string>();

        // Scans all slots for each candidate, so filtering cost grows with candidates × slots.
        Func<string, bool> notUsedPicture =
            picture => testImages.ViewElementsDownCast.Where(e => e.ImageData != null)
                .All(image => image.ImageData.ImageId != picture);

        if (customFilesSettings.ShowMyImages)
        {
            pictures.UnionWith(PictureRepository.Instance.GetCustomImagesOnHdd().Where(notUsedPicture));
        }

        if (customFilesSettings.ShowProgramImages)
        {
            pictures.UnionWith(FactsController.Instance.AllPicturesInAllFacts.Where(notUsedPicture));
            pictures.UnionWith(TestsRepository.Instance.AllPicturesInTests.Where(notUsedPicture));
        }

        return pictures;
    }

    /// <summary>
    /// Keeps the first instance as Instance. A later instance destroys its own GameObject unless
    /// PreloaderContent.outOfAccount is set; in that case it takes over Instance and the earlier
    /// object is not destroyed here.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            if (!PreloaderContent.outOfAccount)
            {
                Destroy(gameObject);
            }
            else
            {
                Instance = this;
            }
        }
    }

    /// <summary>
    /// Runs base setup, then installs one filter shared by the search controller and the pictures
    /// view. The predicate reads testImages on every call, so it follows the current slots rather
    /// than a snapshot.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        // на этих картинках мы в тестах, их трогать нельзя
        Predicate<string> filterPredicate =
            image => testImages.ViewElementsDownCast.All(testElement =>
                testElement.ImageData == null || testElement.ImageData.ImageId != image);
        (searchPictures as SearchTestsPicturesController)?.SetFilterPredicate(filterPredicate);
        // Captured after base.Start. ChangePlacesForDropsLayer offsets from this value.
        startForDropsLayer = placesForDropsCanvas.sortingOrder;
        picturesView.DataFoldersFilter = filterPredicate;
    }

    public override void SetInteractableLessonBut()
    {
        base.SetInteractableLessonBut();

        SetPlayButInteract();
    }

    /// <summary>
    /// Besides the base hide, lowers the drop canvas, cancels any drag in progress and hides the
    /// drop pointers, so no drag state survives into the next opening.
    /// </summary>
    public override void SafetyHideRequestEditor()
    {
        base.SafetyHideRequestEditor();
        ChangePlacesForDropsLayer(false);
        testImages.CancleDrag();
        placesForDropElements.ForEach(element => element.HidePointer());
    }

    /// <summary>
    /// Returns true when the editor may close. The base call's result is discarded. The editor
    /// closes when the request already exists in the current lesson or holds no name, text or image
    /// ids; otherwise the unsaved warning is shown and false is returned.
    /// </summary>
    protected override bool CheckIsSavedRequestAndHide(Action onClickHide)
    {
        if (!EditorShowed)
        {
            return true;
        }

        base.CheckIsSavedRequestAndHide(onClickHide);

        // RequestData is rebuilt here, so the comparison uses the current editor state.
        if (CardsAppLessonsController.Instance.CurrentLesson.ContainsLessonElement(RequestData))
        {
            HideRequestEditor();
            return true;
        }

        if (IsNullOrEmpty())
        {
            HideRequestEditor();
            return true;
        }

        ShowWarningUnSafeFactRequest(true);
        return false;
    }

    /// <summary>
    /// All over an empty image list is true, and slots with "" ids count as empty, so a fresh
    /// four-slot request still qualifies.
    /// </summary>
    private bool IsNullOrEmpty() =>
        string.IsNullOrEmpty(TestName) && string.IsNullOrEmpty(currentRequestText) &&
        RequestImages.All(string.IsNullOrEmpty);

    /// <summary>
    /// Maps a test type to its label key. NotValidType maps to the "all types" key, and any value
    /// without a case throws ArgumentException.
    /// </summary>
    public static string TestTypeName(TestData.TestTypes type)
    {
        switch (type)
        {
            case TestData.TestTypes.ForPicturesAnyRight:
                return FOR_PICTURES_ANY_RIGHT;
            case TestData.TestTypes.ForPicturesOneRight:
                return FOR_PICTURES_ONE_RIGHT;
            case TestData.TestTypes.TwoPicturesOneRight:
                return TWO_PICTURES_ONE_RIGHT;
            case TestData.TestTypes.SixPicturesAnyRight:
                return SIX_PICTURES_ANY_RIGHT;
            case TestData.TestTypes.SixPicturesOneRight:
                return SIX_PICTURES_ONE_RIGHT;
            case TestData.TestTypes.RemoveWrongFour:
                return FOR_PICTURES_REMOVE_WRONG;
            case TestData.TestTypes.RemoveWrongSix:
                return SIX_PICTURES_REMOVE_WRONG;
            case TestData.TestTypes.TrueOrFalse:
                return TRUE_FALSE;
            case TestData.TestTypes.FalseOrTrue:
                return FALSE_TRUE;
            case TestData.TestTypes.Sequence:
                return SEQUENCE;
            case TestData.TestTypes.RightNowTest:
                return RIGHT_NOW_TEST;
            case TestData.TestTypes.SoundTest:
                return SOUND_TEST;
            case TestData.TestTypes.SpeechTest:
                return SPEECH_TEST;
            case TestData.TestTypes.SequenceSpeechTest:
                return SEQUENCE_SPEECH_TEST;
            case TestData.TestTypes.ComboTest:
                return COMBO_TEST;
            case TestData.TestTypes.ExampleTest:
                return EXAMPLE_TEST;
            case TestData.TestTypes.VerticalSequence:
                return VERICAL_SEQUENCE;
            case TestData.TestTypes.MisplacedTest:
                return MISPLACED_TEST;
            case TestData.TestTypes.MisplacedSpeechTest:
                return MISPLACED_SPEECH_TEST;
            case TestData.TestTypes.NotValidType:
                return ALL_TYPES;
            default:
                throw new ArgumentException("Not valid test type: " + type);
        }
    }

    /// <summary>
    /// Converts a UI integer to the enum. An undefined value is logged and falls back to
    /// ForPicturesOneRight instead of throwing.
    /// </summary>
    public static TestData.TestTypes TestTypeByInt(int type)
    {
        if (!Enum.IsDefined(typeof(TestData.TestTypes), type))
        {
            Debug.LogError("type not found: " + type);
            return TestData.TestTypes.ForPicturesOneRight;
        }

        return (TestData.TestTypes) type;
    }

    #region testType

    /// <summary>
    /// The pending coroutine is stopped by name before a new one starts, so at most one close
    /// callback gets registered. The string overload of StartCoroutine is what lets
    /// StopCoroutine(string) find it.
    /// </summary>
    public void ShowChooseTypeWindow(bool show)
    {
        chooseTestTypeWindow.SetActive(show);

        StopCoroutine("HideTypeWindowClickCallback");

        if (show)
        {
            StartCoroutine("HideTypeWindowClickCallback");
        }
    }

    /// <summary>
    /// The close-on-click callback is registered only after 0.3 s of unscaled time, and
    /// WaitForSecondsRealtime ignores Time.timeScale.
    /// </summary>
    private IEnumerator HideTypeWindowClickCallback()
    {
        yield return new WaitForSecondsRealtime(0.3f);
        QuestSceneClickController.Instance.SetCallbackAfterClick(() => { ShowChooseTypeWindow(false); });
    }

    public void OnClickChoosePlayerType()
    {
        ShowChooseTypeWindow(!chooseTestTypeWindow.activeSelf);
    }

    /// <summary>
    /// Handles the choice of a new type. For single-answer types, every right answer except the
    /// first is cleared first. The type must be set before RebuildTestViewByType, because the
    /// rebuild reads testType; the placeholder, drop places and caption are refreshed afterwards
    /// for the same reason.
    /// </summary>
    public void OnClickNewPlayerType(int type)
    {
        TestData.TestTypes newType = TestTypeByInt(type);
        if (newType == TestData.TestTypes.ForPicturesOneRight ||
            newType == TestData.TestTypes.SixPicturesOneRight || newType == TestData.TestTypes.TwoPicturesOneRight)
        {
            // Uses the answers from before the type change. For example, right answers [1, 3] keep
            // ImageIndex 1 and clear 3. With no right answer, index 0 is exempted but not set to
            // right.
            AllAnswerToFalse(currentRightAnswers.Count > 0 ? currentRightAnswers[0] : 0);
        }

        SetCurrentPlayerType(newType);
        RebuildTestViewByType();
        ShowChooseTypeWindow(false);
        SetInteractableLessonBut();
        SetQuestPlaceHolderText();

        ShowAddPictureToSequence();
        ShowPlacesForDrop();
        SetUpPlacesForDrop();
        SetTestElementsText();
    }

    private void SetCurrentPlayerType(TestData.TestTypes type)
    {
        testType = type;
        currentTestTypeText.text = LanguageControl.languagecontrol.GetbyIndex(TestTypeName(type));
    }

    /// <summary>
    /// If parsing fails, type holds the enum's zero value, and that value is applied anyway.
    /// </summary>
    public void ConvertAndSetTestType(string testType)
    {
        Enum.TryParse(testType, out TestData.TestTypes type);
        SetCurrentPlayerType(type);
    }

    #endregion

    private void SetDefaultSelectedImage()
    {
        ChangeImageToModify(0);
    }

    /// <summary>
    /// No bounds check here. SetSpriteSelectedElement later uses this index to pick the slot that
    /// receives a chosen picture.
    /// </summary>
    public void ChangeImageToModify(int imageIndex)
    {
        SelectToModifyImage = imageIndex;
    }

    /// <summary>
    /// testType must already be set, because Sequence decides both the drop-place setup and whether
    /// placed toggles are rebuilt.
    /// </summary>
    private void SetUpTestsView(List<Sprite> sprite, SerializablePicturesData<TestRequestData> data)
    {
        if (data != null)
        {
            BuildTestsView(sprite, data);
        }
        else
        {
            DefaultSetUpTestsView();
        }

        ShowAddPictureToSequence();
        ShowPlacesForDrop();
        SetUpPlacesForDrop();
        if (testType == TestData.TestTypes.Sequence)
        {
            RebuildPlacedToggles();
        }
    }

    /// <summary>
    /// Creates four blank slots. Only the first is marked right, unless the type is Sequence, where
    /// all four are right. Each slot's own type is stamped ForPicturesOneRight whatever testType
    /// is.
    /// </summary>
    private void DefaultSetUpTestsView()
    {
        string[] emptyImages = {
            "", "",
            "", ""
        };
        var sequence = testType == TestData.TestTypes.Sequence;
        testImages.DataElements = emptyImages
            .Select((image, i) => new TestImageRequestGUI.TestImageRequestData(image, false, defaultSprite,
                rightAnswer: sequence || i == 0, index: i, type: TestData.TestTypes.ForPicturesOneRight,
                placedImage: false))
            .Cast<object>()
            .ToList();
    }

    /// <summary>
    /// Rebuilds slots from saved data, one per stored image id. Right and placed flags come from
    /// the index lists stored in the entity. The sprites list is indexed in step with data.images,
    /// so it needs at least as many entries. A failed type parse leaves the enum's zero value.
    /// </summary>
    private void BuildTestsView(List<Sprite> sprites, SerializablePicturesData<TestRequestData> data)
    {
        var testElements = new List<object>();
        var imagesCount = data.images.Count;
        Enum.TryParse(data.Entity.testType, out TestData.TestTypes testTypes);
        for (var i = 0; i < imagesCount; i++)
        {
            var imageId = data.images[i];
            // Unity's object truth test treats a null or destroyed sprite as false, so such slots
            // show defaultSprite.
            var sprite = sprites[i] ? sprites[i] : defaultSprite;
            var isCustomImage = data.customImages.Contains(imageId);
            var imageData = new TestImageRequestGUI.TestImageRequestData(imageId, isCustomImage, sprite,
                data.Entity.rightAnswers.Contains(i), i, testTypes, data.Entity.placedImages.Contains(i));
            testElements.Add(imageData);
        }

        testImages.DataElements = testElements;
    }

    /// <summary>
    /// Returns the slot count for a type and whether every slot is forced to be a right answer.
    /// Four-picture types give 4, TwoPicturesOneRight 2, six-picture types 6, and true/false 1
    /// (forced). Sequence gives Math.Max(2, 6) = 6 (forced). Any other type returns 0 with no
    /// forcing.
    /// </summary>
    public static int CalculateteImagesByTestType(TestData.TestTypes testType, out bool forceRightAnswer)
    {
        var imagesCount = 0;
        forceRightAnswer = false;
        switch (testType)
        {
            case TestData.TestTypes.ForPicturesOneRight:
            case TestData.TestTypes.ForPicturesAnyRight:
            case TestData.TestTypes.RemoveWrongFour:
                imagesCount = TEST_FOUR_ELEMENTS;
                break;
            case TestData.TestTypes.TwoPicturesOneRight:
                imagesCount = TEST_TWO_ELEMENTS;
                break;
            case TestData.TestTypes.SixPicturesOneRight:
            case TestData.TestTypes.RemoveWrongSix:
            case TestData.TestTypes.SixPicturesAnyRight:
                imagesCount = TEST_SIX_ELEMENTS;
                break;
            case TestData.TestTypes.TrueOrFalse:
            case TestData.TestTypes.FalseOrTrue:
                forceRightAnswer = true;
                imagesCount = TEST_ONE_ELEMENTS;
                break;
            case TestData.TestTypes.Sequence:
                forceRightAnswer = true;
                imagesCount = Math.Max(MIN_SEQUENCE_COUNT, TEST_SIX_ELEMENTS);
                break;
        }

        return imagesCount;
    }

    /// <summary>
    /// Keeps existing slots up to the new count, drops the extras and appends blank ones. For
    /// example, going from 4 slots to TwoPicturesOneRight keeps slots 0–1; going to a six-slot type
    /// adds slots 4–5 whose right answer equals forceRightAnswer. A count of 0 leaves the view with
    /// no slots.
    /// </summary>
    private void RebuildTestViewByType()
    {
        var imagesCount = CalculateteImagesByTestType(testType, out var forceRightAnswer);

        List<object> testElements = new List<object>();

        for (int i = 0; i < imagesCount; i++)
        {
            if (testImages.DataElements.Count > i)
            {
                // Elements that are not TestImageRequestData are carried over unchanged.
                if (testImages.DataElements[i] is TestImageRequestGUI.TestImageRequestData images)
                {
                    // если тип теста изменился, тип картинки в элементе нужно изменить
                    images.SetCurrentType(testType);
                    // если тест предполагает что значения правильного ответа зафиксированно 
                    // нужно установить правильный ответ, иначе прост прежний занчения ответа
                    images.SetRightAnswer(images.RightAnswer || forceRightAnswer);
                }

                testElements.Add(testImages.DataElements[i]);
            }
            else
            {
                var data = new TestImageRequestGUI.TestImageRequestData("", false, defaultSprite,
                    rightAnswer: forceRightAnswer, index: i, type: testType, placedImage: false);
                testElements.Add(data);
            }
        }

        testImages.DataElements = testElements;

        // Placed toggles are recomputed only for forced types (true/false and Sequence).
        if (forceRightAnswer)
        {
            RebuildPlacedToggles();
        }
    }

    /// <summary>
    /// Puts the chosen picture into the slot picked by ChangeImageToModify, then refreshes the
    /// pictures view through the base class.
    /// </summary>
    public void SetSpriteSelectedElement(Sprite sprite, string imageId, bool isCustomImage)
    {
        testImages.SetNewTestImage(SelectToModifyImage, sprite, imageId, isCustomImage);

        SetUpPicturesView();
    }

    public override void HidePicturesView()
    {
        base.HidePicturesView();
        StartCoroutine(ReloadRequestImages());
    }

    /// <summary>
    /// Waits until the end of the frame, then asks PictureRepository for each filled slot's picture
    /// and applies the returned sprite through the callback, keeping the slot's id and custom flag.
    /// </summary>
    IEnumerator ReloadRequestImages()
    {
        yield return new WaitForEndOfFrame();
        var notEmpryImage = testImages.ViewElementsDownCast.Where(e =>
            e.ImageData != null && !string.IsNullOrEmpty(e.ImageData.ImageId));
        foreach (var testImage in notEmpryImage)
        {
            PictureRepository.Instance.TryGetAndPut(testImage.ImageData.ImageId,
                PictureRepository.GetFactPicturePath(testImage.ImageData.ImageId),
                cachedPicture =>
                {
                    testImage.SetNewSprite(cachedPicture.sprite, testImage.ImageData.ImageId,
                        testImage.ImageData.IsCustomImage);
                }, testImage.Image);
        }
    }

    /// <summary>
    /// Appends a slot that is right by default, with index equal to the current count. The six-slot
    /// cap is enforced only by ShowAddPictureToSequence hiding the add controls, which runs right
    /// after.
    /// </summary>
    public void AddPictureToSequence()
    {
        testImages.AddPicture(new TestImageRequestGUI.TestImageRequestData("", false, defaultSprite,
            rightAnswer: true, index: testImages.DataElements.Count, type: testType, placedImage: false));
        ShowAddPictureToSequence();
        SetUpPlacesForDrop();
        RebuildPlacedToggles();
        SetInteractableLessonBut();
    }

    /// <summary>
    /// Removal by index through the view, followed by the same refreshes as adding, so drop places
    /// and toggles match the new count.
    /// </summary>
    public void RemovePictureFromSequence(int imageIndex)
    {
        testImages.RemovePicture(imageIndex);
        ShowAddPictureToSequence();
        SetUpPlacesForDrop();
        RebuildPlacedToggles();
        SetInteractableLessonBut();
    }

    /// <summary>
    /// Index of the slot being dragged; -1 until SetDraggableElementIndex is called.
    /// </summary>
    public int DraggableSequenceElement { get; private set; } = -1;

    public void SetDraggableElementIndex(int index)
    {
        DraggableSequenceElement = index;
    }

    /// <summary>
    /// Dropping onto the element's own place does nothing. Otherwise the two slots swap in the
    /// view. This index is not updated after the swap.
    /// </summary>
    public void MoveDraggableElement(int place)
    {
        if (DraggableSequenceElement == place)
        {
            return;
        }

        testImages.SwapPicture(DraggableSequenceElement, place);
    }

    /// <summary>
    /// For example, a starting order of 5 becomes 7 while raised and returns to 5 when lowered.
    /// </summary>
    public void ChangePlacesForDropsLayer(bool up) => 
        placesForDropsCanvas.sortingOrder = up ? startForDropsLayer + 2 : startForDropsLayer;

    #region Editor

    /// <summary>
    /// After the base shows the editor, plays the narrated help for test creation.
    /// </summary>
    public override void ShowRequestEditor()
    {
        base.ShowRequestEditor();

        CardsAppSchoolController.Instance.PlayAudioHelp(AudioHelpPlaces.LanlevanCreateTest, "NARRATOR_TEST_SPEAKER");
    }

    /// <summary>
    /// For a new request, applies the default type and blank fields. Otherwise it restores type,
    /// id, name and first sound. CheckMicroAndFilterRequestId may rewrite requestId through ref;
    /// when it reports true, the speech id is given "" rather than the id. The type is set before
    /// SetUpTestsView and the placeholder, since both depend on it.
    /// </summary>
    public override void SetUpEditorWindow(List<Sprite> sprites, SerializablePicturesData<TestRequestData> data)
    {
        var requestId = data == null ? "" : data._id;
        var isMicroSD = CheckMicroAndFilterRequestId(ref requestId);

        if (data == null)
        {
            ConvertAndSetTestType(DEFAULT_TEST_TYPE);
            SetEditorTextField("");
            SetTestNameText("");
            SetCreateSpeechId("", "");
        }
        else
        {
            ConvertAndSetTestType(data.Entity.testType);
            SetEditorTextField(requestId);
            SetTestNameText(data.label);
            SetCreateSpeechId(data.sounds.Count > 0 ? data.sounds[0] : "", isMicroSD ? "" : requestId);
        }

        SetUpTestsView(sprites, data);
        SetDefaultSelectedImage();
        SetUpPicturesView();
        SetQuestPlaceHolderText();
        SetTestElementsText();
    }

    #endregion

    /// <summary>
    /// Blocked with a notice while custom files cannot be changed; otherwise defers to the base.
    /// </summary>
    public override void ShowPicturesView()
    {
        if (checkCantChangeCustomFiles)
        {
            ShowCantChangeCustomFiles(true);

            return;
        }

        base.ShowPicturesView();
    }

    #region drop

    private void ShowAddPictureToSequence()
    {
        // Shown only for Sequence tests with fewer than six slots.
        var show = testType == TestData.TestTypes.Sequence && testImages.DataElements.Count < MAX_SEQUENCE_COUNT;
        addPictureToSequence.SetActive(show);
        addPictureToSequencePlaces.SetActive(show);
    }

    private void ShowPlacesForDrop() => placesForDrop.SetActive(testType == TestData.TestTypes.Sequence);
    
    private void SetUpPlacesForDrop()
    {
        // Drop places beyond the current slot count are hidden. For example, 4 slots show places
        // 0–3.
        for (int i = 0; i < placesForDropElements.Count; i++)
        {
            placesForDropElements[i].gameObject.SetActive(i < testImages.DataElements.Count);
        }
    }

    #endregion

    private void SetTestElementsText()
    {
        switch (testType)
        {
            case TestData.TestTypes.FalseOrTrue:
            case TestData.TestTypes.TrueOrFalse:
                testElementsText.text = LanguageControl.languagecontrol.GetbyIndex(TEST_ELEMENTS_TEXT_TRUE_FALSE);
                break;
            case TestData.TestTypes.Sequence:
                testElementsText.text = LanguageControl.languagecontrol.GetbyIndex(TEST_ELEMENTS_TEXT_SEQUENCE);
                break;
            default:
                testElementsText.text = LanguageControl.languagecontrol.GetbyIndex(TEST_ELEMENTS_TEXT);
                break;
        }
    }

    #region TestName

    /// <summary>
    /// Inclusive bounds of 5 to 50 characters. For example, "Fruit" at 5 characters passes.
    /// </summary>
    protected bool NameCheckMinQuantitySymbols => testNameTextField.text.Length >= MIN_QUANTITY_SYMBOLS;
    protected bool NameCheckMaxQuantitySymbols => testNameTextField.text.Length <= MAX_QUANTITY_SYMBOLS_TEST_NAME;

    public bool CheckTestNameIntoLimits => NameCheckMinQuantitySymbols && NameCheckMaxQuantitySymbols;

    /// <summary>
    /// Проверяем можно ли разрешить кликать по кнопкам при текущих ограничениях
    /// </summary>
    protected override string DisableButtonsText
    {
        get
        {
            // Checks run in order (name, question, empty images, right answer), and the first
            // failure's message is returned.
            if (!NameCheckMinQuantitySymbols)
            {
                return GetFewSymbolsText(true);
            }

            if (!CheckMinQuantitySymbols)
            {
                return GetFewSymbolsText(false);
            }

            Func<TestImageRequestGUI, bool> notEmptyElement = element => element.ImageData != null;
            var testImages = this.testImages.ViewElementsDownCast.Where(notEmptyElement).ToArray();
            if (!NotEmptyTestImages(testImages))
            {
                return LanguageControl.languagecontrol.GetbyIndex("interface_label_560");
            }
            else if (!HasRightAnswer(testImages))
            {
                return LanguageControl.languagecontrol.GetbyIndex("interface_label_562");
            }

            // When every check passes, the result is a string of two quote characters.
            return "\"\"";
        }
    }

    /// <summary>
    /// With enough question text, shows the forbidden-symbols or found-voice label depending on
    /// containsForbiddenSymbols; otherwise shows the too-few-symbols text for the question.
    /// </summary>
    protected override string DisableRecordButtonText =>
        CheckMinQuantitySymbols
            ? LanguageControl.languagecontrol.GetbyIndex(containsForbiddenSymbols
                ? FORBIDDEN_SYMBOLS_BLOCKED_CREATE_VOICE
                : RECORD_FOUND_VOICE)
            : GetFewSymbolsText(false);


    public async void SetTestNameText(string newText)
    {
        // Assigns only when the value differs from the field's current text.
        if (testNameTextField.text != newText)
        {
            testNameTextField.text = newText;
        }
    }

    protected void TestNameRemoveMultiplyWhiteSpaces()
    {
        testNameTextField.text = testNameTextField.text.RemoveMultiplyWhiteSpaces();
    }

    public void EndEditTestName()
    {
        LinkLessonGUI();
    }

    /// <summary>
    /// Refreshes the buttons on every edit. Past 50 characters, shows "label 50 symbols" in red and
    /// lets the base correct the field.
    /// </summary>
    public void TestNameChanged()
    {
        SetInteractableLessonBut();

        if (!NameCheckMaxQuantitySymbols)
        {
            var message = LanguageControl.languagecontrol.GetbyIndex(MAX_QUANTITY_SYMBOLS_TEXT) +
                          " " + MAX_QUANTITY_SYMBOLS_TEST_NAME + " " +
                          LanguageControl.languagecontrol.GetbyIndex(SYMBOLS_TEXT);
            LoadingProgress.instance.RedProgramMessageShow(message);
            FieldTextBeyondLimitCorrect(testNameTextField);
        }
    }

    #endregion

    /// <summary>
    /// Matches slots by stored ImageIndex, not by position, and clears both the data flag and the
    /// visible toggle. The exempt slot is left as it was, not set to right.
    /// </summary>
    public void AllAnswerToFalse(int exemptionIndex)
    {
        var testImages = this.testImages.ViewElementsDownCast.Where(answer =>
            answer.ImageData != null && answer.ImageData.ImageIndex != exemptionIndex);
        foreach (var testElement in testImages)
        {
            testElement.SetRightAnswer(false);
            testElement.SetAnswerToggleIsOn(false);
        }
    }

    /// <summary>
    /// Sorts filled slots into wrong, right, and right-but-not-placed, then shows or hides the
    /// placed toggles. More than two unplaced right slots: every right slot shows its toggle.
    /// Exactly two: their toggles are hidden when there are no wrong slots; otherwise all right
    /// slots show. Zero or one: the unplaced ones hide, then toggles on placed slots are hidden
    /// from the end.
    /// </summary>
    public void RebuildPlacedToggles()
    {
        var testImages = this.testImages.ViewElementsDownCast.Where(image => image.ImageData != null).ToArray();

        var allTestImages = new List<TestImageRequestGUI>();
        var allWrongTestImages = new List<TestImageRequestGUI>();
        var allRightTestImages = new List<TestImageRequestGUI>();
        var allRightNotPlacedTestImages = new List<TestImageRequestGUI>();

        foreach (var image in testImages)
        {
            allTestImages.Add(image);
            if (!image.ImageData.RightAnswer)
            {
                allWrongTestImages.Add(image);
                continue;
            }

            allRightTestImages.Add(image);
            if (image.ImageData.PlacedImage)
            {
                continue;
            }

            allRightNotPlacedTestImages.Add(image);
        }

        if (allRightNotPlacedTestImages.Count > 2)
        {
            allRightTestImages.ForEach(image => image.ShowPlacedToggle());
        }
        else if (allRightNotPlacedTestImages.Count == 2)
        {
            if (allWrongTestImages.Count < 1)
            {
                allRightNotPlacedTestImages.ForEach(image => image.HidePlacedToggle());
            }
            else
            {
                allRightTestImages.ForEach(image => image.ShowPlacedToggle());
            }
        }
        else
        {
            allRightNotPlacedTestImages.ForEach(image => image.HidePlacedToggle());
            // With one unplaced right slot this is the wrong count. With none, it is 1 if any
            // wrong slot exists, else 0.
            var rightCount = allRightNotPlacedTestImages.Count > 0 ? allWrongTestImages.Count :
                allWrongTestImages.Count > 0 ? 1 : 0;

            // Traced examples: six right slots with five placed gives 2-1-0 = 1, hiding the last
            // placed slot's toggle. All six placed gives 2-0-0 = 2, hiding the last two. One
            // unplaced right slot plus one wrong slot gives 0, so nothing is hidden.
            var removeToggleCount = 2 - allRightNotPlacedTestImages.Count - rightCount;
            if (removeToggleCount <= 0)
            {
                return;
            }

            foreach (var image in allTestImages.Where(image => image.ImageData.PlacedImage).Reverse())
            {
                image.HidePlacedToggle();
                if (--removeToggleCount == 0)
                {
                    return;
                }
            }
        }
    }


    protected void SetPlayButInteract()
    {
        // Play is enabled only when the whole request validates.
        playRequest.interactable = CheckAllComponentsRequest;
    }

    /// <summary>
    /// One-shot handler added by LinkTestView. It ignores hide events; on the first show event it
    /// restores the editor and lesson GUI and then unsubscribes.
    /// </summary>
    private void ShowTestViewCallback(bool show)
    {
        if (!show)
        {
            return;
        }

        // The editor is reactivated only outside the player window.
        if (CardsAppSchoolController.Instance.CurrentWindow != CardsAppSchoolController.Windows.PlayerWindow)
            RequestEditorSetActive(true);
        CardsAppSchoolTestController.Instance.ShowSearchGUI();
        AfterChangeLessonRequestFromLesson();
        LinkLessonGUI();
        LessonManageGUIShow(requestPositionInLesson >= 0);
        TestView.Instance.showTestView -= ShowTestViewCallback;
    }

    private void LinkTestView()
    {
        TestView.Instance.showTestView += ShowTestViewCallback;
    }

    /// <summary>
    /// Hides the lesson view and any pictures view, then plays a TestData built from the live
    /// editor state rather than from saved data.
    /// </summary>
    public void PlayCurrentTestRequest()
    {
        CardsAppLessonsController.Instance.SetVisibleCurrentLessonView(false);
        CardsAppSchoolController.Instance.HideCurrentAnyPicturesView(true);
        TestData testData = new TestData(currentRequestText, testType.ToString(), TestName,
            createSpeechId, RequestImages, currentRightAnswers, "TestRequest", currentPlacedImages);
        EditorPlayTestRequest(testData);
    }

    /// <summary>
    /// Subscribes the restore handler before starting, so the following show event brings the
    /// editor back.
    /// </summary>
    public void EditorPlayTestRequest(TestData testData)
    {
        if (CardsAppSchoolController.Instance.CurrentWindow != CardsAppSchoolController.Windows.PlayerWindow)
            RequestEditorSetActive(false);
        LinkTestView();
        PlayTestRequest(testData);
    }

    /// <summary>
    /// The id is passed by ref, so the TestData's _id field may be rewritten before the test
    /// starts.
    /// </summary>
    public void PlayTestRequest(TestData testData)
    {
        CardsAppSchoolTestView.Instance.HideFrameBackground(true);
        TestView.Instance.ShowTestView(true);
        CardsAppSchoolTestController.Instance.HideSearchGUI();
        CheckMicroAndFilterRequestId(ref testData._id);
        TestController.Instance.StartTestRequest(testData);
        ((IBrowseLessonElement) TestView.Instance).BrowsingLessonElements.SetActive(false);
    }

    /// <summary>
    /// Mutes sounds before the test and subscribes an unmute handler that runs on the next
    /// showTestView event.
    /// </summary>
    public void PupilPlayTestRequest(TestData testData)
    {
        CardsMainControl.instance.SilentMuteSounds();
        TestView.Instance.ShowTestView(true);
        CheckMicroAndFilterRequestId(ref testData._id);
        TestController.Instance.StartTestRequest(testData);
        TestView.Instance.showTestView += HidePupilTestRequest;
    }

    /// <summary>
    /// Runs on the first event whatever the show value is, unmutes music and unsubscribes, so it
    /// fires once per pupil test.
    /// </summary>
    private void HidePupilTestRequest(bool show)
    {
        CardsMainControl.instance.SilentUnMuteMusic();
        TestView.Instance.showTestView -= HidePupilTestRequest;
    }

    /// <summary>
    /// Opens the system explorer filtered to images and passes each chosen file's name, bytes and
    /// size flag to the base UpLoadPicture.
    /// </summary>
    public override void ShowExplorer()
    {
        FileExplorerManager.Instance.ShowSystemFolderExplorerInDefaultDir(
            (str, bytes, correctSize) => { UpLoadPicture(str, bytes, correctSize, true); },
            FileExplorerManager.SystemExplorerSettings.OnlyImages);
    }

    /// <summary>
    /// Pairs a test type with the label key of its question placeholder, as parsed from the
    /// placeholder tag.
    /// </summary>
    private class QuestPlaceHolder
    {
        public TestData.TestTypes testType;
        public readonly string textPlaceHolder;

        public QuestPlaceHolder(TestData.TestTypes type, string textPlaceHolder)
        {
            testType = type;
            this.textPlaceHolder = textPlaceHolder;
        }
    }
}
