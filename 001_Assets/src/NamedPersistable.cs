/// <summary>
/// A persistable of which a scene holds several, one per id (one file and one Url each).
/// </summary>
public abstract class NamedPersistable : Persistable
{
    public abstract string Id { get; }

    /// <summary>
    /// Checks content JSON of this repository, throwing on the first problem; here only empty JSON
    /// is refused.
    /// </summary>
    public virtual void Test(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            throw new EmptyJsonException();
        }
    }
}
