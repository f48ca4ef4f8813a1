/// <summary>
/// Receives how a measurement ended; BaseTaskBreaker invokes it with an ExitType.
/// </summary>
public delegate void OnMeasurementComplete (BaseTaskBreaker.ExitType exitType);
