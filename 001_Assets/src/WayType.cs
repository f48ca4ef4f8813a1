/// <summary>
/// Way types: by level or by points.
/// </summary>
public enum WayType { Level, Points }
