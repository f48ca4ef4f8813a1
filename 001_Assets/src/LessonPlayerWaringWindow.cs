/*
 * Warning panel with three choices: view the current lesson, go back, or switch to record mode.
 * Each button calls the matching singleton controller, plays the click sound and hides the panel;
 * Show only reactivates the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class LessonPlayerWaringWindow : MonoBehaviour
{
    [SerializeField]
    private GameObject panel;
    [SerializeField]
    private Button currentLessonViewButton;
    [SerializeField]
    private Button recordButton;
    [SerializeField]
    private Button backButton;

    private void Start()
    {
        InitButton();
    }

    private void InitButton()
    {
        // Listeners are cleared before being added, so each button runs its action once per click.
        currentLessonViewButton.onClick.RemoveAllListeners();
        currentLessonViewButton.onClick.AddListener(() =>
        {
            CardsAppLessonsController.Instance.ShowCurrentLessonView();
            CardsAppSchoolController.Instance.ClickSound();
            panel.SetActive(false);
        });

        backButton.onClick.RemoveAllListeners();
        backButton.onClick.AddListener(() =>
        {
            CardsAppSchoolController.Instance.BackButtonOnClick();
            CardsAppSchoolController.Instance.ClickSound();
            panel.SetActive(false);
        });

        recordButton.onClick.RemoveAllListeners();
        recordButton.onClick.AddListener(() =>
        {
            CardsAppSchoolController.Instance.RecordModeOn();
            CardsAppSchoolController.Instance.ClickSound();
            panel.SetActive(false);
        });
    }

    public void Show()
    {
        panel.SetActive(true);
    }
}
