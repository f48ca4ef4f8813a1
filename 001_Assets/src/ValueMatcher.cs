/// <summary>
/// Predicate over a single float value, returning whether it matches.
/// </summary>
public delegate bool ValueMatcher (float v);
