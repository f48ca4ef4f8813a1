using System;

/// <summary>
/// Upload of the encoded settings and the encoded game saves to /game/settings.
/// </summary>
[Serializable]
public class SaveSettingsRequest
{
    public string settings;
    public string save;

    public SaveSettingsRequest(string settings, string save)
    {
        this.settings = settings;
        this.save = save;
    }
}
