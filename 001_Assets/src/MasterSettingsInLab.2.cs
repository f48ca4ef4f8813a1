/// <summary>
/// Saving the settings in the lab starts the TaskManager mission and unpauses. It then replaces all
/// scene-loaded handlers with one that turns subtitles on.
/// </summary>
public class MasterSettingsInLab : MasterSettingsOutsideLab
{
    public override void OnSettingsSaved()
    {
        MissionControl.missionControl.StartMission(TaskManager.taskManager.Mission);
        PauseController.instance.UnPause();
        SceneLoadController.Instance.ClearOnSceneLoaded();
        SceneLoadController.Instance.OnSceneLoaded += () => SubtitlesBox.StateSubs(true);
    }
}
