/// <summary>
/// Whether subtitles sit in the upper or the lower position.
/// </summary>
public enum PositionSubtitles { UpPosition, DownPosition }
