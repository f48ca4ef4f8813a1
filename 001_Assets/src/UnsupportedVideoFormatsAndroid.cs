/// <summary>
/// Video formats unsupported on Android; webm is the only one.
/// </summary>
public enum UnsupportedVideoFormatsAndroid { webm }
