/*
 * Mission controller that registers itself as the shared missionControl on Awake, only subscribes
 * on Start, and leaves ResetButtons empty.
 */
using Assets.Scripts.Naurasha;
using UnityEngine;
using UnityEngine.UI;

public class ExpeditionMissionControl : MissionControl
{
    public static ExpeditionMissionControl instance => MissionControl.missionControl as ExpeditionMissionControl;

    protected override void Awake()
    {
        missionControl = this;
    }

    protected override void Start()
    {
        Subscribe();
    }

    protected override void ResetButtons(){}
}
