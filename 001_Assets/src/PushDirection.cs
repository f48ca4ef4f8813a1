/// <summary>
/// Directions a push can take: from the center, downward, or vertically up or down.
/// </summary>
public enum PushDirection { FromCenter, Down180Degree, VerticalDown, VerticalUp }
