/*
 * Product record read by Json.NET. A null included value is stored as an empty string, and every
 * other field keeps what the JSON supplied.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class DrasavoProduct
{
    public string id;
    public string included;
    public string owner;
    public string content;
    public string draft;
    public int tier;
    public bool archvived;

    [JsonConstructor]
    public DrasavoProduct(string id, string included, string owner, string content, string draft, int tier, bool archvived)
    {
        this.id = id;
        this.included = included ?? "";
        this.owner = owner;
        this.content = content;
        this.draft = draft;
        this.tier = tier;
        this.archvived = archvived;
    }
}
