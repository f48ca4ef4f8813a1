using System;
using System.Collections.Generic;

/// <summary>
/// The user's custom voice-overs in one language.
/// </summary>
[Serializable]
public class VoiceoverListResponse
{
    public List<RemoteVoiceoverDescription> items = new List<RemoteVoiceoverDescription>();
}
