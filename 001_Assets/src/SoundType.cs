/// <summary>
/// Sound source kinds: Micro, Robot or NCL_user.
/// </summary>
public enum SoundType { Micro, Robot, NCL_user }
