/*
 * Starts a lesson test element through TestRequestManager and reports its result back to the
 * lesson player. The finish callback is registered before the test starts, so the result of this
 * run reaches it.
 */
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public class PlayerElementTestGUIRequest : LessonElementTestRequestGUI
{
    /// <summary>
    /// Builds a new TestData on every read, from the element's id, test type, label, first sound
    /// (or ""), images, right answers and placed images, with "TestRequest" and "" as fixed
    /// arguments.
    /// </summary>
    protected TestData CreateElementTestData => new TestData(ElementWithPosition.ElementData._id, ElementWithPosition.ElementData.Entity.testType,
        ElementWithPosition.ElementData.label, ElementWithPosition.ElementData.sounds != null && ElementWithPosition.ElementData.sounds.Count > 0 ? 
            ElementWithPosition.ElementData.sounds[0] : "", ElementWithPosition.ElementData.images, ElementWithPosition.ElementData.Entity.rightAnswers,
        "TestRequest", ElementWithPosition.ElementData.Entity.placedImages, "");
    
    
    public override void OnClick()
    {
        SetFinishTestCallback();
        LessonManageGUIController.Instance.GUIByType("Test").ShowCardsAppSchoolUI(false);
        TestRequestManager.Instance.PlayTestRequest(CreateElementTestData);
    }

    protected virtual void SetFinishTestCallback()
    {
        // A pass clears this callback and hides the test view. A fail keeps the callback, so a
        // retry reports again. Every result, pass or fail, finishes the lesson element with the
        // passed flag and the answers array.
        CardsAppSchoolTestController.Instance.SetFromLessonCallback(complete =>
        {
            if (complete.passed)
            {
                CardsAppSchoolTestController.Instance.SetFromLessonCallback(null);
                CardsAppSchoolTestView.Instance.ShowTestView(false);
            }

            LessonPlayerController.Instance.FinishLessonElement(new LessonPlayerController.CompleteElementData(complete.passed, complete.answer.ToArray()));
        });
    }
}
