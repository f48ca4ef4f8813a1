/*
 * Registers itself as the shared MissionControl in Awake and hides the master settings windows
 * before each base scene change.
 */
using UnityEngine;

public class SchoolMasterMissionControl : SchoolMissionControl
{
    public new static SchoolMasterMissionControl Instance
    {
        get { return MissionControl.missionControl as SchoolMasterMissionControl; }
    }

    protected override void Awake()
    {
        MissionControl.missionControl = this;
    }

    protected override void ChangeScene()
    {
        MasterSettings.Instance.ShowWindows(false);
        base.ChangeScene();
    }
}
