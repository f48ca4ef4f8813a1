using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// The DLCs of a product as the server lists them.
/// </summary>
[Serializable]
public class DlcResponse
{
    public List<DlcData> items = new List<DlcData>();

    [JsonIgnore]
    public List<DlcData> Items => items;
}
