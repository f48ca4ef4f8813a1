/*
 * Singleton container of stage sets, with lookups into the set chosen by QuestController's current
 * stage-set id.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameStagesControllersContainer : ControllersContainer<GameStages>
{
    public static GameStagesControllersContainer Instance { get; private set; }
    
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        } else if (PreloaderContent.outOfAccount)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        SetControllers();
    }

    public void ManualAwake()
    {
        Awake();
    }

    /// <summary>
    /// Resolves the current set on each access; throws when that id has no controller.
    /// </summary>
    public Dictionary<int, GameStageData> CurrentGameStages => CurrentController(QuestController.Instance.CurrentGameStagesId).Container.GameStages;

    public GameStageData CurrentStageData(int stage)
    {
        return CurrentGameStages[stage];
    }

    /// <summary>
    /// Lets callers test for a stage before calling CurrentStageData, which throws on a missing
    /// key.
    /// </summary>
    public bool ContainsStage(int stage)
    {
        return CurrentGameStages.ContainsKey(stage);
    }
}
