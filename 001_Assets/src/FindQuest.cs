/// <summary>
/// Takes the terminating sender and stops its wait before the base handling.
/// </summary>
public class FindQuest : ObserveQuest
{
    public override void OnTerminate(Message message)
    {
        message.Sender.Take();
        message.Sender.StopWaiting(this);
        base.OnTerminate(message);
    }
}
