/*
 * Json.NET model that maps lowercase JSON keys to id, included, owner, content, tier and an
 * archived flag.
 */
using Newtonsoft.Json;

public class DlcData
{
    [JsonProperty("id")]
    public string Id { get; set; }
    [JsonProperty("included")]
    public string Included { get; set; }
    [JsonProperty("owner")]
    public string Owner { get; set; }
    [JsonProperty("content")]
    public string Content { get; set; }
    [JsonProperty("tier")]
    public int Tier { get; set; }
    [JsonProperty("archived")]
    public bool Archived { get; set; }
}
