/*
 * Shows one test in the school test list: SetData fills the base data, then images, name, grid
 * cell size and tooltips. Clicking starts that test through TestController, and the quick-add
 * interface adds it to the current lesson or starts it from its theme.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CardsAppSchoolTestGUI : TestGUI, IQuickAddToLesson
{
    [Header("CardsAppSchool")]
    [SerializeField]
    protected Text testName = null;

    #region tooltips
    [Header("Tooltips")]
    [SerializeField]
    protected CardToolTipHolder toolTipMarker = null;
    [SerializeField]
    protected CardToolTipHolder toolTipTestName = null;

    protected const string TEST_FROM = "interface_label_576";
    #endregion tooltips

    /// <summary>
    /// Returns 0 for a single image. An odd count below the number of image slots gives half
    /// rounded up, and anything else gives half rounded down. Examples: 3 images with 4 slots give
    /// 2, and 5 images with 5 slots give 2.
    /// </summary>
    protected int gridScaleCoeff => TestData.Images.Count == 1
        ? 0 : TestData.Images.Count % 2 > 0 && TestData.Images.Count < images.Count
              ? TestData.Images.Count / 2 + 1 : TestData.Images.Count / 2;

    string testLabel;

    protected override void OnEnable() { }

    public override void SetData(object data)
    {
        BaseSetDataTestGUI(data);
        // Null data stops after the base setup, so images, name and tooltips are left unchanged.
        if (data == null)
        {
            return;
        }

        DisableAllImages();
        SetImages();
        SetTestName();
        SetScaleGrid(imagesGrid, gridScaleCoeff);
        SetMarkerTooltip();
        SetTestNameTooltip();
    }

    public override void HideTargetMark()
    {
        noTargetImage.enabled = true;
    }

    public override void ShowTargetMark()
    {
        noTargetImage.enabled = false;
    }

    /// <summary>
    /// Caches the label for SetTestNameTooltip, so it must run before that method.
    /// </summary>
    private void SetTestName()
    {
        testLabel = TestData.dlc == "TestRequest"
            ? TestData.label : TestData.LabelAfterFilter();
        if (testName != null)
        {
            testName.text = testLabel;
        }
    }

    protected void SetMarkerTooltip()
    {
        if (toolTipMarker != null && TestData.Tags.Count > 0)
        {
            // Skipped for a test without tags; assumes the first tag has an entry in DeckSounds.
            toolTipMarker.SetCardNameToToolTip($"{LanguageControl.languagecontrol.GetbyIndex(TEST_FROM)} «{LanguageControl.languagecontrol.GetbyIndex(TagRepository.Instance.DeckSounds[TestData.Tags[0]])}»");
        }

    }

    protected void SetTestNameTooltip()
    {
        if (toolTipTestName != null)
        {
            toolTipTestName.SetCardNameToToolTip(testLabel);
        }
    }

    /// <summary>
    /// Grids with a single-column constraint are left as they are. A coefficient below 1 becomes 1,
    /// otherwise at least 2. Cells are square with side (width - coefficient * spacing.x) /
    /// coefficient; for example width 400, spacing 10 and coefficient 2 give 190.
    /// </summary>
    public static void SetScaleGrid(GridLayoutGroup group, int coefficient)
    {
        if (group != null && group.constraintCount != 1)
        {
            coefficient = coefficient < 1 ? 1 : Math.Max(2, coefficient);
            float width = group.gameObject.transform.GetComponent<RectTransform>().rect.width;
            float newWidth = width - (coefficient * group.spacing.x);
            group.cellSize = new Vector2(newWidth / coefficient, newWidth / coefficient);
        }
    }
    #region OldEnergy
    public override void SetEnergy()
    { }
    #endregion

    #region GuiEvents
    public void StartTestFromLessonGui()
    {
        // NPCs are silenced first so the test start isn't delayed by ongoing speech.
        QuestController.ShutUpEveryoneNPC();
        TestView.Instance.ShowTestView(true);
        TestController.Instance.TestByAvailableTests(TestData);
    }

    public override void OnClick()
    {
        StartTestFromLessonGui();
    }

    public virtual void SetFinishTestCallback()
    {
        // The callback clears itself on first use, then shows the next lesson element for the one
        // currently playing.
        CardsAppSchoolTestController.Instance.SetFromLessonCallback((complete) =>
        {
            CardsAppSchoolTestController.Instance.SetFromLessonCallback(null);
            CardsAppLessonsController.Instance.ViewNewAlienLessonElement(CardsAppLessonsController.Instance.CurrentPlayingElement);
        });
    }

    public void AddToLesson()
    {
        AddTestToLesson();
    }

    public void NotAddToLesson()
    {
        StartTestFromTheme();
    }

    protected void AddTestToLesson()
    {
        // Does nothing once the lesson holds its maximum number of elements.
        if (CardsAppLessonsController.Instance.ExceededMaxLessonElements)
        {
            return;
        }

        CardsAppLessonsController.Instance.AddElementToLesson(new SerializablePicturesData(TestData._id,
            "Test", TestData.Tags.Count > 0 ? TestData.Tags[0] : "", TestData.Images));

    }
    #endregion GuiEvents
}
