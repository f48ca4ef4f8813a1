/// <summary>
/// Target platform, with All as the first value.
/// </summary>
public enum Platform { All, Windows, Android, IOS }
