/*
 * Mission control for this edition. It registers itself as the shared MissionControl and closes
 * any open fact when pausing, showing help or settings, going home or starting a mission. Home and
 * StartMission also apply saved game data first.
 */
using UnityEngine;

public class NaurashaMissionControl : MissionControl
{
    [SerializeField] protected GameObject freeModeIntroBlocker;

    public new static NaurashaMissionControl Instance
    {
        get { return MissionControl.missionControl as NaurashaMissionControl; }
    }

    protected override void Awake()
    {
        MissionControl.missionControl = this;
    }

    public override void PauseGame()
    {
        // Returning early keeps a second pause request from closing the fact and pausing again.
        if (PauseController.instance.isPaused)
            return;

        MissionControl.CloseFact();
        base.PauseGame();
    }

    public override void HelpShow()
    {
        MissionControl.CloseFact();
        base.HelpShow();
    }

    public override void SettingsShow()
    {
        MissionControl.CloseFact();
        base.SettingsShow();
    }

    public override void Home()
    {
        MissionControl.CloseFact();
        SaveController.Instance.GetGameDataFromSave.SetupThings();
        PlayerSettings.SetCurrentScene(MAIN);
        base.Home();
    }

    public override void StartMission(MissionBox.Mission mission)
    {
        // A phase other than Done is only logged; the mission still starts.
        if (SceneLoadController.Instance.Phase != Phase.Done)
        {
            Debug.Log("StartMission(): SceneLoadController.Instance.Phase != Phase.Done");
        }
        SaveController.Instance.GetGameDataFromSave.SetupThings();

        base.StartMission(mission);
        MissionControl.CloseFact();
    }

    public void UnLockFreeModeAfterIntro()
    {
        freeModeIntroBlocker.SetActive(false);
    }
}
