using System;

/// <summary>
/// Base of the voice-over requests: the language the voice is for.
/// </summary>
[Serializable]
public class VoiceoverListRequest
{
    public string language;
}
