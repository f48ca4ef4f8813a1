/*
 * Singleton container of level map repositories, with a lookup that finds which repository holds a
 * given map.
 */
using System.Linq;
using UnityEngine;

public class LevelMapRepositoryContainer : ControllersContainer<LevelMapRepository>
{
    public static LevelMapRepositoryContainer Instance { get; private set; }
    
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (PreloaderContent.outOfAccount)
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

    public LevelMapRepository LevelMapByMap(string map)
    {
        // Returns the first repository whose LevelsData has the map key, in dictionary enumeration
        // order; throws InvalidOperationException when none does.
        return controllers.Values.First(controller => controller.LevelsData.ContainsKey(map));
    }
}
