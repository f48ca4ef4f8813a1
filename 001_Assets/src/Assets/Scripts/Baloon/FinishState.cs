/*
 * Level-end state: entry freezes the balloon, saves the flight record, shows the win screen and
 * resets collectibles. On each update Space presses Play, and the GUI action silences NPCs, fails
 * the running quest and loads the next level. Exit hides the time display and unfreezes the
 * balloon.
 */
using UnityEngine;

namespace Assets.Scripts.Baloon
{
    public class FinishState : BaseAirBaloonState
    {
        public override void Enter()
        {
            AirBaloonController.instance.FreezeMovement(true);
            AirBaloonController.instance.AddRecordFlightTimeToSave();
            CardsViewController.Instance.CardsButtonCounter.CheckUnListenCard();
            BaloonGUIControl.Instance.Show(true, true, true);
            BaloonGUIControl.Instance.ShowWin();
            QuestController.ResetCollectibles();
        }

        public override void ExecuteInBaloonGUI()
        {
            QuestController.ShutUpEveryoneNPC();
            QuestController.Instance.FailRunningQuest();
            BaloonGUIControl.Instance.GoToNextLevel();
        }

        public override void OnUpdateAirBaloonController()
        {
            if (Input.GetKeyDown(KeyCode.Space))
                BaloonGUIControl.Instance.PressPlay();
        }

        public override void Exit()
        {
            BaloonGUIControl.Instance.ShowTimeFlight(false, "", "");
            AirBaloonController.instance.FreezeMovement(false);
        }
    }
}
