/*
 * Response wrapper carrying a school's profile. The profile can be built from a Hashtable, copied
 * from another profile, or built by Json.NET from named parameters. GetDataWithoutUsername returns
 * a copy with username blanked and every other field kept.
 */
using System.Collections;
using System.Security.Claims;
using Newtonsoft.Json;

[System.Serializable]
public class SchoolDataResponse : BaseResponse
{
    public SchoolData data;
}

[System.Serializable]
public class SchoolData
{
    public string username;
    public string name;
    public string city;
    public string address;
    public string association;
    public string description;
    public bool master;
    public string email;
    public string phone;
    public string region;
    public string contact;
    public string position;

    /// <summary>
    /// Each value is cast directly, and an absent string key gives null. master must be present as
    /// a bool, since unboxing null or another type throws.
    /// </summary>
    public SchoolData(Hashtable data)
    {
        username = (string)data["username"];
        name = (string)data["name"];
        city = (string)data["city"];
        address = (string)data["address"];
        association = (string)data["association"];
        description = (string)data["description"];
        master = (bool)data["master"];
        email = (string)data["email"];
        phone = (string)data["phone"];
        region = (string)data["region"];
        contact = (string)data["contact"];
        position = (string)data["position"];
    }

    /// <summary>
    /// Copies username, name, location, contact, position, email and phone. association,
    /// description and master keep their defaults of null, null and false.
    /// </summary>
    public SchoolData(SchoolData newData)
    {
        username = newData.username;
        name = newData.name;
        region = newData.region;
        city = newData.city;
        contact = newData.contact;
        position = newData.position;
        address = newData.address;
        email = newData.email;
        phone = newData.phone;
    }

    [JsonConstructor]
    public SchoolData(string username, string name, string city, string address, string association, string description,
        bool master, string email, string phone, string region, string contact, string position)
    {
        this.username = username;
        this.name = name;
        this.city = city;
        this.address = address;
        this.association = association;
        this.description = description;
        this.master = master;
        this.email = email;
        this.phone = phone;
        this.region = region;
        this.contact = contact;
        this.position = position;
    }

    /// <summary>
    /// Uses an empty string, not null, for username.
    /// </summary>
    public SchoolData GetDataWithoutUsername()
    {
        return new SchoolData("", name, city, address, association, description, master, email, phone, region, contact,
            position);
    }
}
