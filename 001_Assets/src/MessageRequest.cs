using System;

/// <summary>
/// Feedback for support, posted to /game/messages.
/// </summary>
[Serializable]
public class MessageRequest
{
    public string subject;
    public string body;
    public string email;
}
