using System.Collections.Generic;

/// <summary>
/// TSO для табличного ответа на Device list 
/// </summary>
[System.Serializable]
public class DeviceListResponse
{
    public List<DeviceData> devices;
}

/// <summary>
/// Информация об одном устройстве. TSO для табличного ответа на Device list 
/// </summary>
[System.Serializable]
public class DeviceData
{
    public string hardwareId;
    public string name;
    public string model;
    public string type;
    public bool authorized;
    public string duplicatedId;
    public string save;
    public string settings;
    public long updated;
    /// <summary>
    /// Local selection state for the device list.
    /// </summary>
    public bool isChecked;
}
