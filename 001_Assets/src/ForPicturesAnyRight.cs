/// <summary>
/// Picture test that takes all of its behaviour from AnyRight.
/// </summary>
public class ForPicturesAnyRight : AnyRight { }
