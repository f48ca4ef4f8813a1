using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Baloon;
using UnityEngine;

/// <summary>
/// The balloon level flown in the Baloon scene. The level comes from the level source (the map, or
/// the designers' map); finishing it moves the source on, and the next level is loaded in place.
/// </summary>
public class LevelController : MonoBehaviour
{
    public static LevelController Instance { get; private set; }

    /// <summary>
    /// Raised with the level's stage each time a level is loaded or restarted.
    /// </summary>
    public static event Action<int> OnLevelLoaded = stage => { };

    /// <summary>
    /// True while a balloon level runs.
    /// </summary>
    public static bool isArcade => Instance != null;

    /// <summary>
    /// Translation key of the level's title.
    /// </summary>
    public static string Title => Instance?.Level?.label;

    [SerializeField]
    private GameObject terrain;

    /// <summary>
    /// The balloon takes no damage on this level.
    /// </summary>
    public bool isImmortal;

    public LevelData Level { get; private set; }

    public bool IsCurrentLevelLast => Source.IsCurrentLevelLast;

    private static ILevelSource Source => LevelMap.Instance != null ? LevelMap.Instance : LevelDesignMap.Instance;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        Load(Source.CurrentLevel);
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// The flight is reported complete and the source moves on to the next level; Level stays the
    /// finished one until the next is loaded.
    /// </summary>
    public void FinishLevel()
    {
        AirBaloonController.instance.EventDetails.Complete();
        Source.CompleteCurrentLevel();
    }

    public void LoadNextLevel()
    {
        if (LevelMap.Instance != null)
        {
            LevelMap.Instance.ResetPreviousLevel();
        }
        Load(Source.CurrentLevel);
        AirBaloonController.instance.Restart();
    }

    /// <summary>
    /// Plays this level again; after a finish the map goes back to it too.
    /// </summary>
    public void Restart()
    {
        if (LevelMap.Instance != null)
        {
            LevelMap.Instance.CurrentLevelAfterRestart();
        }
        Load(Level);
    }

    public void HideTerrain()
    {
        if (terrain != null)
        {
            terrain.SetActive(false);
        }
    }

    /// <summary>
    /// A new flight record (the level and how it is steered: its type) goes to the balloon.
    /// </summary>
    private void Load(LevelData level)
    {
        Level = level;
        if (AirBaloonController.instance != null)
        {
            AirBaloonController.instance.EventDetails = new BaloonEventDetails(level._id, level.type);
        }
        if (terrain != null)
        {
            terrain.SetActive(true);
        }
        OnLevelLoaded(level.stage);
    }

    /// <summary>
    /// The items the level's creators place, one entry an item: its id and how many of it the level
    /// holds (version). A creator places an item when its target is the id of an item of the quest
    /// scenes.
    /// </summary>
    public static List<MongoDbData> FindItemsForLevel(LevelData level)
    {
        var itemIds = new HashSet<string>(SceneControllersContainer.Instance.controllers.Values
            .Where(scene => scene != null && scene.SceneData?.items != null)
            .SelectMany(scene => scene.SceneData.items)
            .Select(item => item._id));
        return (level.creators ?? new List<CreatorData>())
            .Where(creator => itemIds.Contains(creator.target))
            .GroupBy(creator => creator.target)
            .Select(group => new MongoDbData(group.Key, group.Count()))
            .ToList();
    }
}
