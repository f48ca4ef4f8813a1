/*
 * Mission control that registers itself as the shared instance on Awake and ignores pause requests
 * while the game is already paused. Before going home it stores the main scene as the current
 * scene.
 */
namespace Assets.Scripts.Naurasha
{
    public class JapanSchoolMissionControl : MissionControl
    {
        public static new JapanSchoolMissionControl Instance => MissionControl.missionControl as JapanSchoolMissionControl;

        protected override void Awake()
        {
            MissionControl.missionControl = this;
        }

        public override void PauseGame()
        {
            if (!PauseController.instance.isPaused)
            {
                base.PauseGame();
            }
        }

        public override void Home()
        {
            PlayerSettings.SetCurrentScene(MAIN);
            base.Home();
        }
    }
}
