/// <summary>
/// Handles no keys and always reports that no action was taken.
/// </summary>
public class CardsAppRegistrationWindowKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        actionDone = false;
    }
}
