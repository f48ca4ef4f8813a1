/// <summary>
/// Abstract base that reports whether a model holds no data; subclasses decide what counts as
/// empty.
/// </summary>
public abstract class EmptyModelData
{
    public abstract bool EmptyModel { get; }
}
