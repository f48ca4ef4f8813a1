/*
 * Card view for a fact lesson element. It adds a tooltip when data is set, and on click it shows
 * the fact UI and reports the result to CardsAppLessonsController.
 */
using UnityEngine;
using UnityEngine.UI;

public class LessonElementViewCardGUI : LessonElementCardGUI
{
    public override void SetData(object data)
    {
        base.SetData(data);
        if (data != null)
        {
            SetMarkerTooltip();
        }
    }

    public override void OnClickFact()
    {
        LessonManageGUIController.Instance.GUIByType("Fact").ShowCardsAppSchoolUI(true);
        // Added before the base call. On completion, the playing element is passed to
        // ViewNewAlienLessonElement. In every case the lesson view is then rebuilt and the fact UI
        // hidden.
        _callbackAfterFact += (complete) =>
        {
            if (complete)
            {
                CardsAppLessonsController.Instance.ViewNewAlienLessonElement(CardsAppLessonsController.Instance.CurrentPlayingElement);
            }
            CardsAppLessonsController.Instance.BuildCurrentLessonView();
            LessonManageGUIController.Instance.GUIByType("Fact").ShowCardsAppSchoolUI(false);
        };
        base.OnClickFact();
    }
}
