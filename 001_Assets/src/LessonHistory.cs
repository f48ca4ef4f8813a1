/*
 * Keeps a most-recent-first history of at most 20 lessons, with a parallel list of their results
 * that shares the same indexes. The history is saved through SettingsController as JSON wrapped in
 * LessonStack. ParseSavableObject finds the saved string by the "LessonHistory" name and rebuilds
 * both lists in pairs. Each update removes an existing copy of the lesson or evicts the oldest
 * entry, inserts the lesson at the front and saves.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

public class LessonHistory : OnlyHddSavable
{
    /// <summary>
    /// Shape of the saved JSON. Name is always "LessonHistory", so the saved string contains the
    /// text that ParseSavableObject searches for.
    /// </summary>
    private class LessonStack
    {
        public string Name;
        public readonly List<CardsAppLessonData> Lessons;
        public readonly List<ReportLessonRequest> LessonResults;

        public LessonStack(List<CardsAppLessonData> Lessons, List<ReportLessonRequest> LessonResults)
        {
            Name = NAME;
            this.Lessons = Lessons;
            this.LessonResults = LessonResults;
        }
    }

    private const string NAME = "LessonHistory";
    private const int STACK_SIZE = 20;

    // наличие незасейвленного урока в стеке
    public bool CheckUnSavedLessonInHistory => Lessons.Any(lesson => lesson.Id < 0 && lesson.HaveAnyElement);
    /// <summary>
    /// Index of the first unsaved lesson that has elements, or -1 when there is none.
    /// </summary>
    public int UnSaveElementIndex => Lessons.FindIndex(lesson => lesson.Id < 0 && lesson.HaveAnyElement);
    
    public int FindLessonIndex(CardsAppLessonData lessonData)
    {
        // Saved lessons (Id 0 or above) are matched by Id. Unsaved ones are matched with Equals.
        if (lessonData.Id >= 0)
        {
            return Lessons.FindIndex(les => lessonData.Id == les.Id);
        }
        return Lessons.FindIndex(les => les.Equals(lessonData));
    }

    public List<CardsAppLessonData> Lessons = new List<CardsAppLessonData>();
    public List<ReportLessonRequest> LessonResults = new List<ReportLessonRequest>();
    
    public override string SavableObject 
    {
        get
        {
            // Lessons without elements are dropped before saving together with their results,
            // so after a reload the two lists stay index-aligned.
            var kept = Enumerable.Range(0, Lessons.Count).Where(i => Lessons[i].HaveAnyElement).ToList();
            // Results are kept only for indexes below LessonResults.Count. For example, 3 lessons
            // with elements and 2 results save 3 lessons but only 2 results.
            var stack = new LessonStack(kept.Select(i => Lessons[i]).ToList(),
                kept.Where(i => i < LessonResults.Count).Select(i => LessonResults[i]).ToList());
            return JsonConvert.SerializeObject(stack);
        }
    }

    public override void ParseSavableObject()
    {
        int place = SettingsController.Instance.OnlyHddObjectsAfterParse.FindIndex(str => str.Contains(NAME));
        // If no saved string contains the name, the lists are left as they are.
        if (place <= -1)
            return;
        
        var stack = SettingsController.Instance.OnlyHddObjectsAfterParse[place];
        var jObject = (JObject)JsonConvert.DeserializeObject(stack);
        if (jObject != null)
        {
            var lessons = jObject.Value<JArray>("Lessons");
            var results = jObject.Value<JArray>("LessonResults");
            FillLessons(lessons, results);
        }
    }

    protected virtual void FillLessons(JArray lessons, JArray lessonResults)
    {
        for (int i = 0; i < lessons.Count; i ++)
        {
            // Lessons are loaded only while a matching result exists. For example, 3 saved lessons
            // and 2 results load 2 pairs. The theme view is set up afterwards, even when nothing
            // was loaded.
            if (lessonResults.Count > i)
            {
                Lessons.Add(new CardsAppLessonData(lessons[i] as JObject));
                LessonResults.Add(new ReportLessonRequest(lessonResults[i] as JObject));
            }
        }

        ThemeViewController.Instance.LessonHistorySetUp();
    }
    
    public void UpdateLessonsToHistory(CardsAppLessonData lesson)
    {
        int index = FindLessonIndex(lesson);
        
        // An existing copy is removed, otherwise the oldest entry is dropped when full. For
        // example, a new lesson added to a full list removes index 19, inserts at 0 and keeps 20
        // entries. This overload changes only Lessons, not LessonResults.
        if (index > -1)
            Lessons.RemoveAt(index);
        else if (Lessons.Count == STACK_SIZE)
            Lessons.RemoveAt(STACK_SIZE-1);
        
        Lessons.Insert(0, lesson);
        SettingsController.Instance.Save();
    }
    
    public void UpdateLessonsToHistory(CardsAppLessonData lesson, ReportLessonRequest lessonResult)
    {
        int index = FindLessonIndex(lesson);
        
        // Removes from both lists at the same index, so lessons and results stay paired.
        if (index > -1)
        {
            Lessons.RemoveAt(index);
            LessonResults.RemoveAt(index);
        }
        else if (Lessons.Count == STACK_SIZE)
        {
            Lessons.RemoveAt(STACK_SIZE-1);
            LessonResults.RemoveAt(STACK_SIZE-1);
        }
        
        Lessons.Insert(0, lesson);
        LessonResults.Insert(0, lessonResult);
        
        SettingsController.Instance.Save();
    }
    
    public void UpdateRecentLessonInHistory(CardsAppLessonData lesson)
    {
        if (Lessons.Count < 1)
            return;
        
        // Replaces the front entry with a copy built from the lesson and its own Id. An empty
        // history does nothing.
        Lessons[0] = new CardsAppLessonData(lesson, lesson.Id);
        SettingsController.Instance.Save();
    }
    
    public void DeleteFromHistory(CardsAppLessonData lesson)
    {
        int index = FindLessonIndex(lesson);
        // Removes only from Lessons, and saves only when the lesson was found.
        if (index > -1)
        {
            Lessons.RemoveAt(index);
            SettingsController.Instance.Save();
        }
    }
}
