/*
 * Mission control subclass whose Awake only registers it as the shared mission control, without
 * running the base Awake.
 */
namespace Assets.Scripts.Naurasha
{
    public class JapanSchoolMasterMissionControl : JapanSchoolMissionControl
    {
        public new static JapanSchoolMasterMissionControl Instance => MissionControl.missionControl as JapanSchoolMasterMissionControl;

        protected override void Awake()
        {
            MissionControl.missionControl = this;
        }
    }
}
