/*
 * LevelMap variant for the "Main" scene. Awake keeps the first instance as Instance and destroys
 * any later one, Start runs Init and then Link, and PlayLevel hides the map before the base call.
 * StartLevel with a terrain of zero points does not start a level; instead it passes every
 * creator's target to ExpeditionMainControl as the task list.
 */
using System.Linq;
using Assets.Scripts.Baloon;
using UnityEngine.SceneManagement;

/// <summary>
/// Редактор экспедиции
/// </summary>
public class ExpeditionLevelMap : LevelMap
{
    public override string Scene => "Main";

    protected override void Awake()
    {
        // если ссылка на instance не установлена
        if (Instance == null)
        {
            // тогда это значение становится ссылкой
            Instance = this;
        }
        else
            // если ссылка уже существует, удаляем объект
            Destroy(gameObject);
    }

    protected override void Start()
    {
        Init();
        Link();
    }

    public override void PlayLevel()
    {
        Show(false);
        base.PlayLevel();
    }

    public override void StartLevel(LevelData levelData)
    {
        if (levelData.terrain.totalPoints == 0)
        {
            // First throws when the creators list is empty.
            string taskName = levelData.creators.First().target;
            ExpeditionMainControl.instance.SetLevelTasks(levelData.creators.Select(data =>data.target).ToList());
            return;
        }

        base.StartLevel(levelData);
    }
    

    protected override void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        SetMapNavigateButtons();
    }
}
