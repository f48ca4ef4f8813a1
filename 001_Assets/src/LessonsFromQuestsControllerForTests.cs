/*
 * Test helper around the lessons controller. It fetches single lessons through the test HTTP
 * client and collects the items of quest conditions of type PassLesson. It also decodes the
 * lessons bundled in a Base64 text asset. Init registers the given controller as the shared
 * instance and copies its text asset.
 */
using Assets.Scripts.Home_edition.StatisticsServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class LessonsFromQuestsControllerForTests : LessonsFromQuestsController
{
    private const string GET_LESSON_URL = "/game/lessons/";

    public void Init(LessonsFromQuestsController instance)
    {
        Instance = instance;
        this.textAsset = instance.TextAsset;
    }

    /// <summary>
    /// Returns null for an empty response or any value other than ok. The alien-private-lesson
    /// branch only logs, then also falls through to null.
    /// </summary>
    public CardsAppLessonData GetLesson(long lessonId)
    {
        string response = StatisticsForTest.statisticsForTest.SendGet(Statistics.statistics.BASE_URL + GET_LESSON_URL + lessonId);
        if (String.IsNullOrEmpty(response))
        {
            Debug.LogError("Not get lesson: " + lessonId+ "response empty");
            return null;
        }

        SaveLessonResponse saveLessonResponse = ParseLessonResponseObj(response);
        if (saveLessonResponse.value == "ok")
        {
            return new CardsAppLessonData(saveLessonResponse.Data.content, lessonId);
        }

        if (CardsAppLessonsController.TryLoadAlienPrivateLesson(saveLessonResponse.details))
        {
            Debug.LogError("Try load private alien lesson: " + lessonId);

        }
        else
        {
            Debug.LogError("Not loaded lesson: " + lessonId + " details: " + saveLessonResponse.details);
        }
        
        Debug.Log(String.Format("Lesson not found : {0}", lessonId));

        return null;
    }

    public SaveLessonResponse ParseLessonResponseObj(string json)
    {
        return new SaveLessonResponse((JObject)JsonConvert.DeserializeObject(json));
    }

    /// <summary>
    /// Downloads the controller's scene data first. It keeps NPCs having at least one PassLesson
    /// condition and flattens all their quests' conditions, then filters again so only PassLesson
    /// items remain. Items are not deduplicated: conditions PassLesson A, Talk B, PassLesson A
    /// yield A, A.
    /// </summary>
    public string[] FilterDownloadedControllerData(QuestSceneControllerForTests controller)
    {
        controller.DownLoad();
        return controller.SceneData.npcs
            .Where(npc => npc.quests.Any(quest => quest.conditions.Any(condition => condition.type == "PassLesson")))
            .SelectMany(quest => quest.quests.SelectMany(qst => qst.conditions))
            .Where(condition => condition.type == "PassLesson")
            .Select(cond => cond.item).ToArray();
    }

    /// <summary>
    /// The asset text is Base64 of UTF-8 JSON holding a lessons array. Each element becomes one
    /// lesson, and a missing lessons key makes the loop throw.
    /// </summary>
    public List<CardsAppLessonData> AssetLessons()
    {
        JObject json = (JObject)JsonConvert.DeserializeObject(Encoding.UTF8.GetString(Convert.FromBase64String(TextAsset.text)));
        List<CardsAppLessonData> lessons = new List<CardsAppLessonData>();
        foreach (JToken lesson in json.Value<JArray>("lessons"))
        {
            lessons.Add(new CardsAppLessonData((JObject)lesson));
        }

        return lessons;
    }

}
