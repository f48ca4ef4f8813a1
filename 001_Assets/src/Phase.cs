/// <summary>
/// Stages of a load, process and unload cycle, ending with Done.
/// </summary>
public enum Phase { Load, Processing, Unload, Done }
