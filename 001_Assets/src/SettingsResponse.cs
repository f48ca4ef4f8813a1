using System;

/// <summary>
/// Settings stored on the server for the user: the encoded settings and saves, the server time of
/// their upload and whether they are newer than this device's.
/// </summary>
[Serializable]
public class SettingsResponse
{
    public string settings;
    public string save;
    public long serverTime;
    public bool isNew;
}
