/// <summary>
/// Visual style names, from station to newCL.
/// </summary>
public enum Style { station, baloon, classic, cards, robot, newCL }
