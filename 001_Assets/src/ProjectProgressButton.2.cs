/*
 * Shows one project's state on a slider and enables the button unless the project is not started.
 * The state is read again at Start and on every thing-added event from QuestController and
 * MasterSettings, and both events are unsubscribed on destroy. Clicking opens the project page
 * unless the mission is not ready for execution.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProjectProgressButton : MonoBehaviour
{
    /// <summary>
    /// Loading message keys; ProjectPageController.RunArcade picks one at random.
    /// </summary>
    public static readonly string[] arcadeLoading =
    {
        "quest_label_28", "quest_label_29", "quest_label_30"
    };

    [SerializeField] Slider slider;
    [SerializeField] string projectId;
    [SerializeField] Button button;
    [SerializeField] string arcadeScene;

    private GameData.ProjectState _projectState;
    private bool IsEnabled => _projectState != GameData.ProjectState.NotStarted;

    void Start()
    {
        QuestController.Instance.OnThingAdded += ThingAdded;
        MasterSettings.Instance.OnThingAdd += ThingAdded;
        ThingAdded();
    }

    void OnDestroy()
    {
        QuestController.Instance.OnThingAdded -= ThingAdded;
        MasterSettings.Instance.OnThingAdd -= ThingAdded;
    }

    private void ThingAdded()
    {
        _projectState = SaveController.Instance.GetGameDataFromSave.GetProjectState(projectId);
        button.enabled = IsEnabled;
        slider.value = GetValueByState(_projectState);
    }

    /// <summary>
    /// Not started maps to 0, started to the current project's progress measured against the save,
    /// ready to 1, and any other state to 0.
    /// </summary>
    private float GetValueByState(GameData.ProjectState state)
    {
        switch (state)
        {
            case GameData.ProjectState.NotStarted:
                return 0;
            case GameData.ProjectState.Started:
                return ThingsProgressValue;
            case GameData.ProjectState.Ready:
                return 1;
            default:
                return 0;
        }
    }

    private float ThingsProgressValue
    {
        get { return SaveController.Instance.CurrentProject.data.GetProgress( SaveController.Instance.GetGameDataFromSave); }
    }

    public void OnClick()
    {
        if (MissionControl.missionControl.IsNotReadyForExecution)
        {
            return;
        }
        
        ProjectPageController.Instance.Show(true);
        
        SchoolMainControl.ChangeTaskEditorCanvasLayer(false);
    }
}
