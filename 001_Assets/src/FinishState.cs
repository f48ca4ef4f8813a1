/*
 * Ends a flight at the finish line. Enter stops the flying sound, freezes movement, saves the
 * flight time, finishes the level, shows the win screen and banks collected quest items. The GUI
 * action tears down quest state and loads the next level. Space presses play, and Exit unfreezes
 * movement.
 */
using UnityEngine;

public class FinishState : BaseAirBaloonState
{
    public override void Enter() {
        AudioManager.instance.Stop("Flying sound");
        AirBaloonController.instance.FreezeMovement(true);
        AirBaloonController.instance.AddRecordFlightTimeToSave();
        CardsViewController.Instance.CardsButtonCounter.CheckUnListenCard(false);
        LevelController.Instance.FinishLevel();

        BaloonGUIControl.Instance.Show(true, true, true);
        BaloonGUIControl.Instance.ShowWin();
        if(AirBaloonController.instance.CollectQuestData.Count > 0) {
            // The whole list is stored under the first entry's id, with its Count as the amount.
            // For example, three entries save three of that item. The list is then cleared so the
            // same entries are not counted on a later save.
            SaveController.Instance.CollectItemOnLevel(AirBaloonController.instance.CollectQuestData[0]._id, AirBaloonController.instance.CollectQuestData.Count);
            AirBaloonController.instance.CollectQuestData.Clear();
        }
        QuestController.ResetCollectibles();
    }

    /// <summary>
    /// Runs on the GUI action: quest state is torn down through QuestController, and any running
    /// quest is failed, before moving to the next level.
    /// </summary>
    public override void ExecuteInBaloonGUI() {
        QuestController.DisableAllFrozen();
        QuestController.ShutEveryone();
        QuestController.Instance.FailRunningQuest();
        BaloonGUIControl.Instance.GoToNextLevel();
    }

    public override void OnUpdateAirBaloonController() {
        if (Input.GetKeyDown(KeyCode.Space)) {
            BaloonGUIControl.Instance.PressPlay();
        }
    }

    public override void Exit() {
        BaloonGUIControl.Instance.ShowTimeFlight(false, "", "");
        AirBaloonController.instance.FreezeMovement(false);
    }
}
