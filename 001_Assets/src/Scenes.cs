/// <summary>
/// Names the three scenes: Simple, Baloon and SchoolNorlalin.
/// </summary>
public enum Scenes { Simple, Baloon, SchoolNorlalin }
