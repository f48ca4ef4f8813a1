/*
 * Extends the mission controller so that any open fact closes before pause, help, settings, home
 * and mission start, and shows a notification while SettingsController has new settings. Awake
 * registers this instance as missionControl without calling the base Awake. Start refreshes the
 * notification and subscribes it to settings arrivals, and OnDisable unsubscribes it. Home and
 * StartMission both re-run SetupThings from saved game data.
 */
using UnityEngine;

public class SchoolMissionControl : MissionControl
{
    [SerializeField] private GameObject settingsUpdateNotification;

    public System.Action DescribeThingAdd;

    public static SchoolMissionControl instance => missionControl as SchoolMissionControl;

    protected override void Awake()
    {
        missionControl = this;
    }

    protected override void Start()
    {
        base.Start();
        UpdateNotification();
        SettingsController.Instance.onSettingsRecieved += UpdateNotification;
    }

    protected void OnDisable()
    {
        SettingsController.Instance.onSettingsRecieved -= UpdateNotification;
    }

    private void OnApplicationPause(bool pause)
    {
        // Pausing the application also pauses the game, subject to the PausePanelNotReady guard in
        // PauseGame.
        if (pause)
        {
            PauseGame();
        }
    }

    public override void PauseGame()
    {
        if (PausePanelNotReady)
            return;

        CloseFact();
        base.PauseGame();
    }

    public override void HelpShow()
    {
        if (IsNotReadyForExecution)
            return;

        CloseFact();
        base.HelpShow();
    }

    public override void SettingsShow()
    {
        if (IsNotReadyForExecution)
            return;

        CloseFact();
        base.SettingsShow();
    }

    public override void FreeModeOn()
    {
        base.FreeModeOn();
        SpeechCashe.speechCashe.Play("common_speech_18", false, true);
    }

    public override void Home()
    {
        base.Home();
       
        CloseFact();

        if(VersionController.Instance.HasTutorOrLanguageUI)
            MasterSettings.Instance.ChangeStateTutorPanel();

        SaveController.Instance.GetGameDataFromSave.SetupThings();
        // Tasks are destroyed for the location of TaskManager's current mission, and then Main is
        // stored as the current scene.
        GameDataController.gameDataComtroller.GetController(MissionBox.GetLocation(TaskManager.taskManager.mission)).DestroyTasks();
        PlayerSettings.SetCurrentScene("Main");
    }

    public override void StartMission(MissionBox.Mission mission)
    {
        // The running quest is stopped and things are restored from save before the base starts
        // the new mission.
        TaskManager.taskManager.StopQuest();
        SaveController.Instance.GetGameDataFromSave.SetupThings();
        base.StartMission(mission);

        CloseFact();

        if (!VersionController.Instance.HasTutorOrLanguageUI)
        {
            return;
        }
        MasterSettings.Instance.ChangeStateTutorPanel();
    }

    protected override void ChangeScene()
    {
        base.ChangeScene();

        MasterSettings.Instance.ShowWindows(false);
    }

    public void UpdateNotification()
    {
        settingsUpdateNotification.SetActive(SettingsController.Instance.HasNewSettings);
    }
}
