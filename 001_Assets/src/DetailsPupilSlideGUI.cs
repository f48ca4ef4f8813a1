/*
 * Shows one pupil slide in a result details list, with a name tooltip and a button that shows the
 * pupil's answer. It keeps the attempt details from DetailsResultData. OnClick and the button's
 * interactable state both depend on there being a completed attempt.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DetailsPupilSlideGUI : LessonElementPupilSlideGUI
{
    [SerializeField] private Button showAnswer;
    [SerializeField] private CardToolTipHolder toolTipMarker;

    private LessonPlayerController.PassedElementData details;
    public override void SetData(object data)
    {
        // Any data other than DetailsResultData empties and hides the element.
        if (!(data is DetailsResultGUI.DetailsResultData detailsResultData))
        {
            ElementWithPosition = null;
            ShowDataWindow(false);
            return;
        }
        ElementWithPosition = new PupilSlideGUIData(detailsResultData.ElementData as SerializablePicturesData<PupilSlideData>);
        details = detailsResultData.Details;
        ShowDataWindow(true);
        SetMarkerTooltip();
        SetInteractShowAnswer();
    }

    public override void OnClick()
    {
        // Uses the last completed attempt; with none, nothing is shown.
        var slideData = details.Attempts.LastOrDefault(attempt => attempt.Complete);
        if (slideData is null)
        {
            return;
        }
        PupilSlideManager.Instance.ShowPupilAnswer(ElementWithPosition.ElementData._id,
            slideData.SlideTextAnswer,
            slideData.SlideSpeechAnswer,
            slideData.SlideFileAnswer);
    }

    protected void SetMarkerTooltip()
    {
        var id = ElementWithPosition.ElementData._id;
        // id is passed by ref and may be rewritten before it is displayed.
        LessonElementRequestManager<SerializablePicturesData<PupilSlideData>>.CheckMicroAndFilterRequestId(ref id);
        // Ids up to 11 characters are shown whole; longer ones are cut to a short prefix followed
        // by an ellipsis.
        string idSubstring = id.Length <= 11 ? id : new string(id.ToCharArray().SubArray(0, 8)) + "...";
        toolTipMarker.SetCardNameToToolTip(" «" + idSubstring + "»");
    }

    private void SetInteractShowAnswer()
    {
        // Matches OnClick, which shows an answer only from a completed attempt.
        showAnswer.interactable = details.Attempts.Any(attempt => attempt.Complete);
    }
}
