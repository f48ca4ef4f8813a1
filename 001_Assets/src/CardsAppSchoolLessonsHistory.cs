/*
 * Adds one CardsAppLessonData per lesson object; the lessonResults array is never read.
 */
using Newtonsoft.Json.Linq;

public class CardsAppSchoolLessonsHistory : LessonHistory
{
    protected override void FillLessons(JArray lessons, JArray lessonResults)
    {
        foreach (var lesson in lessons)
        {
            Lessons.Add(new CardsAppLessonData((JObject)lesson));
        }
    }
}
