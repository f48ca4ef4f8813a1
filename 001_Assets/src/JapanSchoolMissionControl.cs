/*
 * Adds readiness checks to the mission control's pause, help, settings and home actions and plays
 * a speech after free mode turns on. When not offline, it also closes a window through
 * MasterSettings after the base Home or StartMission call. Awake registers this object in the
 * static field that the instance getter casts, so the getter is null if another type registered.
 */
using UnityEngine;

public class JapanSchoolMissionControl : MissionControl
{
    public static JapanSchoolMissionControl instance { get { return MissionControl.missionControl as JapanSchoolMissionControl; } }
    /// <summary>
    /// Does the same registration as the base Awake, which is not called here.
    /// </summary>
    protected override void Awake()
    {
        missionControl = this;
    }
    public override void PauseGame()
    {
        // Pausing is skipped while already paused or before the initial lab is set.
        if (PausePanelNotReady)
            return;
        base.PauseGame();
    }
    public override void HelpShow()
    {
        if (IsNotReadyForExecution)
            return;
        base.HelpShow();
    }
    public override void SettingsShow()
    {
        if (IsNotReadyForExecution)
            return;
        base.SettingsShow();
    }
    public override void FreeModeOn()
    {
        base.FreeModeOn();
        SpeechCashe.speechCashe.Play("common_speech_18", false, true);
    }
    public override void Home()
    {
        if (IsNotReadyForExecution)
            return;
        PlayerSettings.SetCurrentScene("Main");
        // Tasks of the current mission's location are destroyed before leaving; this only
        // happens once the readiness check above has passed.
        GameDataController.gameDataComtroller.GetController(MissionBox.GetLocation(TaskManager.taskManager.mission)).DestroyTasks();
        base.Home();
        // Runs after base Home has scheduled the delayed scene load, so the window closes before
        // the new scene loads.
        if (!Statistics.statistics.isOffline)
            MasterSettings.Instance.OpenOrCloseWindowJapan(false);
    }
    public override void StartMission(MissionBox.Mission mission)
    {
        base.StartMission(mission);

        // Runs even when the base call returned early on its own readiness check.
        if (!Statistics.statistics.isOffline)
            MasterSettings.Instance.OpenOrCloseWindowJapan(false);
    }
}
