using System;
using System.Collections.Generic;

/// <summary>
/// Names custom voice-overs (by id) in one language, e.g. to delete them.
/// </summary>
[Serializable]
public class VoicesOverRequest : VoiceoverListRequest
{
    public List<string> ids;

    public VoicesOverRequest(string id, string language)
    {
        ids = new List<string> { id };
        this.language = language;
    }
}
