using System;

/// <summary>
/// One custom voice-over on the server: its speech key, the address of its audio and whether the
/// audio is mp3.
/// </summary>
[Serializable]
public class RemoteVoiceoverDescription
{
    public string key;
    public string url;
    public bool mp3;
}
