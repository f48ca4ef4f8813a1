/*
 * Keeps lessons in a dictionary keyed by id at runtime and saves them through Newtonsoft.Json as a
 * plain list of lesson content. Serialization callbacks convert between the two: before writing,
 * the list is rebuilt from the dictionary's content, and after reading, the dictionary is rebuilt
 * from the list with each saved lesson wrapped as a response object. Lookups and edits work on the
 * dictionary only.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

public class CardsAppLessonsContainer
{
    /// <summary>
    /// The only serialized member; JsonProperty is needed because the field is private.
    /// </summary>
    [JsonProperty]
    List<CardsAppLessonData> lessons;

    [JsonIgnore]
    public Dictionary<long, LessonResponseData> Lessons;

    public static CardsAppLessonsContainer GetNewLessonContainer()
    {
        return new CardsAppLessonsContainer()
        {
            lessons = new List<CardsAppLessonData>(),
            Lessons = new Dictionary<long, LessonResponseData>()
        };
    }

    public LessonResponseData LessonById(long id)
    {
        // Unknown ids give null instead of a thrown KeyNotFoundException.
        if (!ContainsLesson(id))
        {
            return null;
        }

        return Lessons[id];
    }

    #region Serialize

    [OnSerializing]
    public void OnBeforeSerialization(StreamingContext context)
    {
        OnBeforeSerialize();
    }

    [OnDeserialized]
    public void OnAfterDeserialization(StreamingContext context)
    {
        OnAfterDeserialize();
    }

    public void OnBeforeSerialize()
    {
        if (Lessons != null)
        {
            // A null dictionary leaves the current list to be written as is.
            lessons = new List<CardsAppLessonData>(Lessons.Values.Select(value => value.content));
        }
    }

    public void OnAfterDeserialize()
    {
        Lessons = new Dictionary<long, LessonResponseData>();
        
        // A missing list in the saved data becomes empty, so the container is usable after reading
        // older or partial data.
        if (lessons == null)
        {
            lessons = new List<CardsAppLessonData>();
        }
        
        foreach (var savedLesson in lessons)
        {
            // Add throws if the saved list holds the same id twice.
            Lessons.Add(savedLesson.Id, LessonResponseData.FromHddData(savedLesson.Id, new CardsAppLessonData(savedLesson,savedLesson.Id)));
        }
    }

    #endregion

    public bool ContainsLesson(long id)
    {
        return Lessons.ContainsKey(id);
    }

    public void AddOrUpdateLesson(LessonResponseData lesson)
    {
        // The wrapper's id wins: the content id is overwritten when they differ.
        if (lesson.id != lesson.content.Id)
        {
            lesson.content.SetId(lesson.id);
        }

        // Indexer assignment replaces an existing lesson with the same id instead of throwing.
        Lessons[lesson.id] = lesson;
    }

    public void DeleteLesson(long id)
    {
        if (Lessons.ContainsKey(id))
        {
            Lessons.Remove(id);
            return;
        }

        // An unknown id only logs and changes nothing.
        UnityEngine.Debug.Log($"lesson not found on hdd: {id}");
    }

    public void ChangeLessonId(long oldLessonId, long newLessonId)
    {
        if (Lessons.ContainsKey(oldLessonId))
        {
            var lesson = Lessons[oldLessonId];
            Lessons.Remove(oldLessonId);
            // The new id is set on the lesson and its content before re-adding, so AddOrUpdateLesson
            // files the lesson under the new key.
            lesson.id = newLessonId;
            lesson.content.SetId(newLessonId);
            AddOrUpdateLesson(lesson);
            return;
        }

        // An unknown old id only logs and changes nothing.
        UnityEngine.Debug.Log($"not contains lesson in container: {oldLessonId}");
    }

    public void ClearLessons()
    {
        Lessons.Clear();
        lessons.Clear();
    }
}
