using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level designers' map: plays the levels of its list one after another, apart from the
/// player's progress. While it is in the scene, subtitles are always shown.
/// </summary>
public class LevelDesignMap : MonoBehaviour, ILevelSource
{
    [SerializeField]
    private List<string> levelIds = new List<string>();

    private int index;
    private bool allPlayed;

    public static LevelDesignMap Instance { get; private set; }

    public static bool IsLevels => Instance != null;

    public string Scene => "Baloon";

    public LevelData CurrentLevel => LevelRepository.Instance.GetLevelData(levelIds[index]);

    public LevelData NextLevel => index < levelIds.Count - 1 ? LevelRepository.Instance.GetLevelData(levelIds[index + 1]) : null;

    /// <summary>
    /// True once the last level of the list has been completed.
    /// </summary>
    public bool IsCurrentLevelLast => allPlayed;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void CompleteCurrentLevel()
    {
        if (index < levelIds.Count - 1)
        {
            index++;
        }
        else
        {
            allPlayed = true;
        }
    }
}
