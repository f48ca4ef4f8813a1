/*
 * Lesson editor window that can be shown or hidden and exposes an event carrying
 * DataForGenerateLesson.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CardsApp.Lesson.Editor
{
    public interface IEditorLessonWindow
    {
        void Hide();
        void Show();

        UnityEvent<DataForGenerateLesson> OnFinishCreatLesson { get; }
    }
}
