/// <summary>
/// Sync roles: All, Independent, Slave or Master.
/// </summary>
public enum Sync { All, Independent, Slave, Master }
