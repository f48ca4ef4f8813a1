using UnityEngine;

using Assets.Scripts.Quests;


public class QuestLocation : MonoBehaviour, IQuestObject
{
    public static QuestLocation Instance {get; private set;}
    
    [SerializeField]
    private int resetToStage = -1; // -1 - don't reset

    [SerializeField]
    private string id;

    [SerializeField]
    private string productName;

    [SerializeField]
    private string gameStagesId;

    public string ProductName {
        get{ return productName; }
    }

    public string Id {
        get{ return id; }
    }

    /// <summary>
    /// Sets the stage id and scene on the controller before Start, so quest controllers that
    /// initialise in Awake see this location; Instance points at the newest location.
    /// </summary>
    void Awake()
    {   
        QuestController.Instance.SetCurrentStageId(gameStagesId);
        QuestController.Instance.SetCurrentScene(id);
        Instance = this;
    }
    
    /// <summary>
    /// Order matters: reset first, then ArriveTo, then ContinueProject, so arrival logic runs
    /// against the reset stage state.
    /// </summary>
    protected virtual void Start()
    {
        ResetToStage(resetToStage); // !! ВАЖНО ЧТОБЫ КОНТРОЛЛЕРЫ ОТ КВЕСТОВ ДЕЛАЛИ ИНИТ В АВЕЙКЕ!!
        // всякие очистки
        // будем сбрасывать всё в старте. Потому что есть счёт, который при обновлении дорожки будет сбрасываться
        // также это дорожка для перехода между сценами любыми

        QuestController.Instance.ArriveTo();
        QuestController.Instance.ContinueProject();
    }

    void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }





    /// <summary>
    /// Переход на другую локацию (или разные стейджи в BasicTutorial)
    /// </summary>
    /// <param name="stage">-1 для обычной локации</param>
    public void SetStage(int stage)
    {
        QuestController.Instance.SetCurrentStageId(gameStagesId);
        QuestController.Instance.SetCurrentScene(id);

        // Stored so a later Start or reset uses the same stage that was last requested.
        resetToStage = stage;
        ResetToStage(stage);

        QuestController.Instance.ArriveTo();
    }

    /// <summary>
    /// -1 для обычной локации
    /// </summary>
    protected virtual void ResetToStage(int stage)
    {
        if(stage < 0) //-1 можно использовать для дефолтных действий на сцене
        {
            QuestController.Instance.SetStageForAllStagedGui(QuestController.Instance.Stage);
            QuestController.Instance.ChangeStage();
            return;
        }

        // for case when we want start quest from any location with activated objects
        QuestController.Instance.ResetStageTo(stage);
        SaveController.Instance.ResetProjects();
    }

}
