/// <summary>
/// Halts the balloon during a quest scene click. Enter zeroes both speeds and freezes the game and
/// movement. Each update waits until the click state is NONE, then unfreezes both and returns to
/// MoveState.
/// </summary>
public class ServiceStopState : BaseAirBaloonState
{
    public override void Enter() {
        AirBaloonController.instance.currentSpeedHorizontal = 0;
        AirBaloonController.instance.currentSpeedVertical = 0;
        SceneSensorConnector.instance.FreezeGame(true);
        AirBaloonController.instance.FreezeMovement(true);
    }

    public override void OnUpdateAirBaloonController() {
        if (QuestSceneClickController.Instance.SceneClickState != QuestSceneClickController.SceneClickTypes.NONE)
            return;

        AirBaloonController.instance.FreezeMovement(false);
        SceneSensorConnector.instance.FreezeGame(false);
        AirBaloonController.instance.ChangeState(new MoveState());
    }
}
