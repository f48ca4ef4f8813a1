/*
 * Paged list of student rows. Show and Hide only toggle the surrounding window.
 */
using UnityEngine;

public class StudentsView : PagedDataView<LessonByStudentData, StartLessonByStudentGUI>
{
    [SerializeField] private GameObject viewWindow;

    public void Show()
    {
        viewWindow.SetActive(true);
    }

    public void Hide()
    {
        viewWindow.SetActive(false);
    }
}
