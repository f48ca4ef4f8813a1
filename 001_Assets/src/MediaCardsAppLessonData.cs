/*
 * Lesson data that, after the base class reads the lesson object, also builds media pairs from its
 * media object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;

public class MediaCardsAppLessonData : CardsAppLessonData
{
    public readonly MediaPairs media;

    public MediaCardsAppLessonData(JObject jLessonObject) : base(jLessonObject)
    {
        media = new MediaPairs(jLessonObject.Value<JObject>("media"));
    }
}
