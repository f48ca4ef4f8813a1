/*
 * Starts a test from a lesson's details screen. OnClick subscribes ShowTestView to
 * TestView.showTestView before starting. Because that event carries the inverted flag, the details
 * element is hidden when the test opens; when it closes, the element is restored and the handler
 * unsubscribes itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class DetailsTestGUI : CardsAppSchoolTestGUI
{
    [SerializeField]
    private GameObject completeMarker;

    public void ShowCompleteMarker(bool show)
    {
        completeMarker.SetActive(show);
    }

    public override void OnClick()
    {
        TestView.Instance.showTestView += ShowTestView;
        StartTestFromLessonGui();
    }

    public static void ShowTestView(bool show)
    {
        if (!show)
        {
            ClassesManager.Instance.HideLessonElementInDetails();
            LessonManageGUIController.Instance.GUIByType("Test").ShowCardsAppSchoolUI(false);
        }
        else
        {
            LessonManageGUIController.Instance.GUIByType("Test").ShowCardsAppSchoolUI(true);
            ClassesManager.Instance.ShowLessonElementInDetails();
            TestView.Instance.showTestView -= ShowTestView;
        }
    }

    /// <summary>
    /// Left empty, so no finish callback is set for tests started here.
    /// </summary>
    public override void SetFinishTestCallback()
    {

    }
}
