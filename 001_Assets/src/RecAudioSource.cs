/// <summary>
/// Audio source for recording: microphone, system sound, or none.
/// </summary>
public enum RecAudioSource { Mic, System, None }
