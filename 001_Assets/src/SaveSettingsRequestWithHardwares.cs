using System;
using System.Collections.Generic;

/// <summary>
/// Settings upload that also names the devices (hardware ids) the settings belong to.
/// </summary>
[Serializable]
public class SaveSettingsRequestWithHardwares : SaveSettingsRequest
{
    public List<string> hardwares;

    public SaveSettingsRequestWithHardwares(string settings, string save, List<string> hardwares) : base(settings, save)
    {
        this.hardwares = hardwares;
    }
}
