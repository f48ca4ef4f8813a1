/*
 * After settings are saved, starts the current mission, unpauses, and replaces every scene-loaded
 * handler with one that turns subtitles on.
 */
using Assets.Scripts.Naurasha;
public class MasterSettingsInLab : MasterSettingsOutsideLab
{
    public override void OnSettingsSaved()
    {
        MissionControl.missionControl.StartMission(TaskManager.taskManager.Mission);
        PauseController.instance.UnPause();

        SceneLoadController.Instance.ClearOnSceneLoaded();

        SceneLoadController.Instance.OnSceneLoaded += () => { SubtitlesBox.StateSubs(true); };
    }
}
