/*
 * Shows one project's progress on a slider and opens the project page on click. On Start and on
 * every QuestController.OnThingAdded until destroyed, it re-reads the project state from save. A
 * state of None disables the button, Started shows thing progress, and Ready shows a full bar.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProjectProgressButton : MonoBehaviour
{
    [SerializeField] private Slider slider;
    [SerializeField] private string projectId;
    [SerializeField] private Button button;
    [SerializeField] private string arcadeScene;

    /// <summary>
    /// Localization keys that ProjectPageController.RunArcade picks from at random for its loading
    /// message.
    /// </summary>
    public static readonly string[] arcadeLoading = { "quest_label_28", "quest_label_29", "quest_label_30" };

    private GameData.ProjectState _projectState;
    private bool IsEnabled => _projectState != GameData.ProjectState.None;

    private void Start()
    {
        QuestController.Instance.OnThingAdded += ThingAdded;
        // Called once directly, so the slider is right before any thing is added.
        ThingAdded();
    }

    private void OnDestroy()
    {
        QuestController.Instance.OnThingAdded -= ThingAdded;
    }

    private void ThingAdded()
    {
        _projectState = SaveController.Instance.GetGameDataFromSave.GetProjectState(projectId);
        button.enabled = IsEnabled;
        slider.value = GetValueByState(_projectState);
    }

    private float GetValueByState(GameData.ProjectState state)
    {
        switch (state)
        {
            case GameData.ProjectState.Started:
                return ThingsProgressValue;
            case GameData.ProjectState.Ready:
                return 1f;
        }

        return 0f;
    }

    /// <summary>
    /// Progress comes from SaveController's current project data, measured against the saved game
    /// data.
    /// </summary>
    private float ThingsProgressValue =>
        SaveController.Instance.CurrentProject.data.GetProgress(SaveController.Instance.GetGameDataFromSave);

    public void OnClick()
    {
        ProjectPageController.Instance.Show(true);
    }
}
