/*
 * Registers itself as the shared MissionControl in Awake, without calling the base Awake. It
 * exposes itself typed, giving null when another subclass is registered.
 */
using UnityEngine;

public class JapanSchoolMasterMissionControl : JapanSchoolMissionControl
{
    public new static JapanSchoolMasterMissionControl Instance
    {
        get { return MissionControl.missionControl as JapanSchoolMasterMissionControl; }
    }

    protected override void Awake()
    {
        MissionControl.missionControl = this;
    }
}
