/*
 * Shows one entry of a pupil's lesson report: the lesson element that was answered, the counts of
 * attempts and successful attempts, and markers for completion, deleted elements and viewed
 * slides. SetData stores the DetailsResultData, then fills the element panel, the attempt texts
 * and the complete marker, in that order. The element panel clears all five sub-views and fills
 * only the one that matches the element type. The viewed state of slides is read from and written
 * to ClassesManager, using the report currently shown and this entry's position in the results.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DetailsResultGUI : DataBinded
{

    [SerializeField]
    private DetailsElementCardGUI cardGui;
    [SerializeField]
    private DetailsTestGUI testGui;
    [SerializeField]
    private DetailsFactRequestGUI factRequestGui;
    [SerializeField]
    private DetailsTestRequestGUI testRequestGui;
    [SerializeField]
    private DetailsPupilSlideGUI pupilSlideGUI;

    [SerializeField] 
    private Text attemptsText;
    [SerializeField]
    private Text successAttemptsText;

    [SerializeField]
    private GameObject completeMarker;
    [SerializeField]
    private GameObject viewedSlideMarker;
    [SerializeField]
    private GameObject deletedElementMarker;

    public DetailsResultData DetailsData { get; private set; }

    public override void SetData(object data)
    {
        DetailsData = data as DetailsResultData;

        base.SetData(data);

        // Null data stops here, before any member of DetailsData is read.
        if (data == null) { return; }

        SetLessonElement();
        SetAttemptsText();
        ShowCompleteMarker();
    }

    protected virtual void SetLessonElement()
    {
        // Every sub-view is cleared first, so only the one matching the current type keeps any
        // data.
        cardGui.SetData(null);
        testGui.SetData(null);
        factRequestGui.SetData(null);
        testRequestGui.SetData(null);
        pupilSlideGUI.SetData(null);

        // если данные о конкретном ответе (карточка или тест) не сохранены, то ставим соответствующую отметку в панели и не заполняем конкретный тип 
        if (DetailsData.ElementData == null)
        {
            ShowDeletedMarker(true);
     
            // A deleted element is also recorded as viewed in the report, so it shows as viewed
            // without a click.
            ClassesManager.Instance.SlideViewedInReport(ClassesManager.Instance.ShowingDetailsGUI.ResultData, DetailsData.PositionInResults);
            ShowViewedMarker(true);
            
            return;
        }

        ShowDeletedMarker(false);
        ShowViewedMarker(false);

        // Any other type leaves all sub-views empty.
        switch (DetailsData.ElementData.type)
        {
            case "Fact":
                
                FactCard fact = FactsController.Instance.GetFactCardById(DetailsData.ElementData._id);
                // An id the facts controller does not find still shows a placeholder fact from
                // GetUnknownFact.
                cardGui.SetData(fact != null ? fact : FactsController.Instance.GetUnknownFact(DetailsData.ElementData._id));
                
                break;

            case "Test":
                
                TestData test = TestsRepository.Instance.GetTestById(DetailsData.ElementData._id);
                // An id the repository does not find still shows a placeholder test from
                // GetUnknownTest.
                testGui.SetData(test != null ? test : TestsRepository.Instance.GetUnknownTest(DetailsData.ElementData._id));
                
                break;

            case "FactRequest":
                
                factRequestGui.SetData(new LessonElementFactRequestGUI.FactRequestGUIData(DetailsData.ElementData, 0));
                
                break;

            case "TestRequest":
                
                // The as cast gives null when the element is not a
                // SerializablePicturesData<TestRequestData>.
                testRequestGui.SetData(new LessonElementTestRequestGUI.TestRequestGUIData(DetailsData.ElementData as SerializablePicturesData<TestRequestData>, 0));
                
                break;

            case "PupilSlide":
                
                // The viewed marker shows the stored state only when at least one attempt is
                // complete; otherwise it stays hidden from the reset above.
                if (DetailsData.Details.Attempts.Any(attempt => attempt.Complete))
                {
                    ShowViewedMarker(ClassesManager.Instance.CheckSlideInReportViewed(
                        ClassesManager.Instance.ShowingDetailsGUI.ResultData, DetailsData.PositionInResults));
                }
                // The slide view gets the whole DetailsResultData, not just the element.
                pupilSlideGUI.SetData(DetailsData);

                break;
        }
    }

    /// <summary>
    /// Localization keys passed to GetbyIndex.
    /// </summary>
    private const string ATTEMPTS = "interface_label_690";
    private const string SUCCESS_ATTEMPTS = "interface_label_691";
    private const string LISTENED = "interface_label_692";
    private const string FULL_LISTENED = "interface_label_693";

    private void SetAttemptsText()
    {
        // Fact and FactRequest entries use the listened and fully listened labels, and every other
        // type uses the attempts and successful attempts labels. For example, 3 attempts with 1
        // complete show the first label followed by 3 and the second followed by 1.
        if (DetailsData.Details.Type == "Fact" || DetailsData.Details.Type == "FactRequest")
        {
            attemptsText.text = LanguageControl.languagecontrol.GetbyIndex(LISTENED) + " " + DetailsData.Details.Attempts.Count.ToString();
            successAttemptsText.text = LanguageControl.languagecontrol.GetbyIndex(FULL_LISTENED) + " " +  DetailsData.Details.Attempts.FindAll(attempt => attempt.Complete).Count.ToString();
        }
        else
        {
            attemptsText.text = LanguageControl.languagecontrol.GetbyIndex(ATTEMPTS) + " " + DetailsData.Details.Attempts.Count.ToString();
            successAttemptsText.text =LanguageControl.languagecontrol.GetbyIndex(SUCCESS_ATTEMPTS) + " " +  DetailsData.Details.Attempts.FindAll(attempt => attempt.Complete).Count.ToString();
        }
    }

    private void ShowCompleteMarker()
    {
        // One completion flag drives the panel marker and the markers of three sub-views; the card
        // and slide views get no marker.
        if (DetailsData.Details.Attempts.Any(attempt => attempt.Complete))
        {
            completeMarker.SetActive(true);
            testGui.ShowCompleteMarker(true);
            factRequestGui.ShowCompleteMarker(true);
            testRequestGui.ShowCompleteMarker(true);
        }
        else
        {
            completeMarker.SetActive(false);
            testGui.ShowCompleteMarker(false);
            factRequestGui.ShowCompleteMarker(false);
            testRequestGui.ShowCompleteMarker(false);
        }
    }

    private void ShowDeletedMarker(bool show)
    {
        deletedElementMarker.SetActive(show);
    }

    private void ShowViewedMarker(bool show)
    {
        viewedSlideMarker.SetActive(show);
    }

    public void ViewedSlide()
    {
        // Entries with no complete attempt are ignored, so the click does nothing for them.
        if (!DetailsData.Details.Attempts.Any(attempt => attempt.Complete))
        {
            return;
        }

        ClassesManager.Instance.SlideViewedInReport(ClassesManager.Instance.ShowingDetailsGUI.ResultData, DetailsData.PositionInResults);
        
        ShowViewedMarker(true);
    }
    
    public class DetailsResultData
    {
        /// <summary>
        /// PositionInResults is the index passed to ClassesManager to store and check the viewed
        /// state; ElementData is null when the element was not saved.
        /// </summary>
        public LessonPlayerController.PassedElementData Details;
        public SerializablePicturesData ElementData;
        public int PositionInResults;
        
        public DetailsResultData(int positionInResults, LessonPlayerController.PassedElementData details, SerializablePicturesData elementData)
        {
            Details = details;
            ElementData = elementData;
            PositionInResults = positionInResults;
        }
    }
}
