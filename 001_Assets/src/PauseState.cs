/*
 * Stops game time and the flying sound while paused, and chooses the GUI layout by health. The GUI
 * action unpauses first. If the previous state was FinishState, it re-runs that state's GUI
 * action; otherwise it re-enables the rigidbody and returns to MoveState.
 */
using UnityEngine;

public class PauseState : BaseAirBaloonState
{
    public override void Enter() {
        Time.timeScale = 0;
        AudioManager.instance.Stop("Flying sound");
        PauseController.instance.PauseAndSaveSpeechCashe();
        // Zero or negative health shows the GUI with its second flag off.
        if (AirBaloonController.instance.Helth <= 0)
            BaloonGUIControl.Instance.Show(true, false, true);
        else
            BaloonGUIControl.Instance.Show(true, true, true);
    }

    public override void ExecuteInBaloonGUI() {
        if (PauseController.instance.isPaused) {
            PauseController.instance.UnPauseAndSaveSpeechCashe(null);
        }
        if (AirBaloonController.instance.previousState is FinishState) {
            AirBaloonController.instance.previousState.ExecuteInBaloonGUI();
            return;
        }
        AirBaloonController.instance.ChangeStateRigidbody(true);
        AirBaloonController.instance.ChangeState(new MoveState());
    }

    public override void Exit() {
        PauseController.instance.UnPauseAndSaveSpeechCashe(null);
    }
}
