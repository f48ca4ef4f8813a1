/// <summary>
/// Zeroes both speeds and freezes the game and movement on entry. Exit unfreezes movement only,
/// leaving the game frozen.
/// </summary>
public class TestState : BaseAirBaloonState
{
	public override void Enter() {
        AirBaloonController.instance.currentSpeedHorizontal = 0;
        AirBaloonController.instance.currentSpeedVertical = 0;
        SceneSensorConnector.instance.FreezeGame(true);
        AirBaloonController.instance.FreezeMovement(true);
    }

    public override void Exit() {
        AirBaloonController.instance.FreezeMovement(false);
    }
}
