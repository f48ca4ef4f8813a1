/*
 * Container that pairs a settings string and a save string with a long time value.
 */
using Newtonsoft.Json.Linq;

public class DefferedSettingsData
{
    public string settings;
    public string save;
    public long time;

    public DefferedSettingsData(string settings, string save, long time)
    {
        this.settings = settings;
        this.save = save;
        this.time = time;
    }
}
