/// <summary>
/// Adds the descriptive fields name, picture, description and type to the _id, version and dlc it
/// inherits.
/// </summary>
[System.Serializable]
public class PrototypeData : MongoDbData
{
    public string name;
    public string picture;
    public string description;
    public string type;
}
