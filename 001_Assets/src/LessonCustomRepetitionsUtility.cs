/*
 * Works out how many times a fact's exercise repeats, choosing a strategy by the main product, and
 * reads or writes per-fact repetition overrides kept in a lesson as JSON option strings. The
 * cards_app strategy checks only the playing lesson's override. The cards_app_school strategy
 * chooses between the lesson override, the settings override and the fact's own default, depending
 * on the current window. Both nested strategies call back into the outer instance's
 * TryGetRepetitionsFromLesson, so every lookup uses the same matching rule: an option string that
 * contains the fact id.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;


/// <summary>
/// Вспомогательный класс для получения количества повторений для конкретного факта 
/// </summary>
public class LessonCustomRepetitionsUtility
{
    private Fact fact;

    public LessonCustomRepetitionsUtility(Fact fact)
    {
        this.fact = fact;
    }
    
    public int GetFactExerciseRepetitions()
    {
        StatisticsProduct product = VersionController.Instance.MainProduct;
        // Any product other than the two handled here throws NotSupportedException.
        switch (product)
        {
            case StatisticsProduct.cards_app: 
                return new CardsAppUtility(this, fact).GetFactExerciseRepetitions();
            case StatisticsProduct.cards_app_school:
                return new CardsAppSchoolUtility(this, fact).GetFactExerciseRepetitions();
            default:
                throw new NotSupportedException($"{nameof(LessonCustomRepetitionsUtility)} not supported {product} in {nameof(StatisticsProduct)}");
        }
    }

    /// <summary>
    /// Попробовать перезаписать количество повторений для определенного вопроса в уроке
    /// </summary>
    /// <param name="repetitions"></param>
    /// <returns>False - если этот вопрос не обнаружен в текущем уроке, иначе true</returns>
    public bool TryReWriteRepetitionsIntoLesson(int repetitions)
    {
        CardsAppLessonData lesson = CardsAppLessonsController.Instance.CurrentLesson;
        // Returns false without changing anything when there is no current lesson or the fact is
        // not in it.
        if (!(lesson?.ContainsFactInLesson(fact) ?? false)) return false;
        // Every option whose text contains the fact id is removed before the new one is added, so
        // the lesson is left with one override for this fact.
        lesson.RemoveOption(option => option.Contains(fact.GetId()));
        CustomRepetitions customRepetitions = new CustomRepetitions(fact.GetId(), repetitions);
        lesson.AddCustomRepetitionsOption(customRepetitions);
        return true;
    }

    /// <summary>
    /// Попробовать вытащить количество повторений для определенного вопроса из урока
    /// </summary>
    /// <param name="lesson"></param>
    /// <param name="repetitions"></param>
    /// <returns>False - если этот вопрос не обнаружен в уроке, иначе true</returns>
    public bool TryGetRepetitionsFromLesson(CardsAppLessonData lesson, out int repetitions)
    {
        // The out value is 0 whenever the method returns false.
        repetitions = 0;
        string customRepetitions = lesson.FindOptionBy(option => option.Contains(fact.GetId()));
        // An empty or missing option string means the lesson has no override for this fact.
        if (string.IsNullOrEmpty(customRepetitions)) return false;
        // The matched option is parsed as CustomRepetitions JSON, and only its Repetitions count
        // is returned.
        repetitions = JsonConvert.DeserializeObject<CustomRepetitions>(customRepetitions).Repetitions;
        return true;
    }

    private class CardsAppSchoolUtility
    {
        private Fact fact;
        private LessonCustomRepetitionsUtility context;

        private bool IsInCreateLessonWindow =>
            CardsAppSchoolController.Instance.CurrentWindow == CardsAppSchoolController.Windows.ThemesWindow;
        private bool IsInEditorLessonWindow =>
            CardsAppSchoolController.Instance.CurrentWindow == CardsAppSchoolController.Windows.CurrentLessonWindow;
        private bool IsInPlayerWindow =>
            CardsAppSchoolController.Instance.CurrentWindow == CardsAppSchoolController.Windows.PlayerWindow;
    
        public CardsAppSchoolUtility(LessonCustomRepetitionsUtility context, Fact fact)
        {
            this.fact = fact;
            this.context = context;
        }

        /// <summary>
        /// Example: in the player or lesson editor window with a lesson override of 5, this returns
        /// 5; in the themes window with a settings value of 3, it returns 3; in any other window,
        /// or when the matching override is absent, it returns fact.repetitions.
        /// </summary>
        public int GetFactExerciseRepetitions()
        {
            int defaultRepetitions = fact.repetitions;
            int lessonRepetitions = 0;
            CardsAppLessonData lesson = CardsAppLessonsController.Instance.CurrentLesson;
            // Because of short-circuiting, the lesson options are searched only when the lesson
            // actually contains the fact.
            bool hasLessonRepetitions = (lesson?.ContainsFactInLesson(fact) ?? false) && context.TryGetRepetitionsFromLesson(lesson, out lessonRepetitions);
            // The settings lookup always runs, but its value is used only in the themes window.
            bool hasSettingsRepetitions = SettingsController.Instance.RepetitionsCustomContainer.TryGetValue(fact.GetId(), out int repetitionsSettings);

            if ((IsInPlayerWindow || IsInEditorLessonWindow) && hasLessonRepetitions) return lessonRepetitions;
            if (IsInCreateLessonWindow && hasSettingsRepetitions) return repetitionsSettings;

            return defaultRepetitions;
        }
    }

    private class CardsAppUtility
    {
        private Fact fact;
        private LessonCustomRepetitionsUtility context;
        
        public CardsAppUtility(LessonCustomRepetitionsUtility context, Fact fact)
        {
            this.fact = fact;
            this.context = context;
        }
        
        public int GetFactExerciseRepetitions()
        {
            // The playing lesson is passed as it is to the lookup; without an override, the fact's
            // own count is used.
            if (context.TryGetRepetitionsFromLesson(LessonPlayerController.PlayingLesson, out int lessonRepetitions)) return lessonRepetitions;
            return fact.repetitions;
        }
    }
}

/// <summary>
/// Serialized to JSON as a lesson option; ElementID holds the fact id, and that id is what the
/// option lookups search for.
/// </summary>
[System.Serializable]
public struct CustomRepetitions
{
    public string ElementID;
    public int Repetitions;

    public CustomRepetitions(string elementID, int repetitions)
    {
        ElementID = elementID;
        Repetitions = repetitions;
    }
}
