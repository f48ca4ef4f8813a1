/// <summary>
/// App edition, with All as the first value.
/// </summary>
public enum Version { All, Home, School, JapanSchool, KazakhSchool, Expedition }
