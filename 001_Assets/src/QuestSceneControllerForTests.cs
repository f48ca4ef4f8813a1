/*
 * Test version of the quest scene controller. It downloads scene JSON through the test client and
 * parses it only when the check passes.
 */
using Assets.Scripts.Home_edition.StatisticsServer;
using UnityEngine;

public class QuestSceneControllerForTests : QuestSceneController
{
    public override void DownLoad()
    {
        string json = StatisticsForTest.statisticsForTest.SendGet(Url);
        if (CheckData(json))
        {
            Parse(json);
        }
    }

    public override void Parse(string json)
    {
        Json = json;
        // The delegate deserializes the stored JSON anew each time it is invoked.
        sceneData = () => JsonUtility.FromJson<QuestSceneData>(json);
    }
}
