using System;

/// <summary>
/// A sensor this account has used, kept in the game settings: its id, its type code and whether the
/// server gave it to this account (owner), found it in use by another (sharing) or refused it (none).
/// </summary>
[Serializable]
public class SensorInfo
{
    public string id;
    public string type;
    public OwnerStatus status;

    public enum OwnerStatus
    {
        owner,
        sharing,
        none
    }
}
