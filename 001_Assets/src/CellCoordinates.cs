/*
 * Immutable integer X/Y pair for table cells, compared member by member through Equals.
 */
using System;

public readonly struct CellCoordinates : IEquatable<CellCoordinates>
{
    public int X { get; }
    public int Y { get; }

    public CellCoordinates(int x, int y)
    {
        X = x;
        Y = y;
    }

    public bool Equals(CellCoordinates otherCoords)
    {
        return (X == otherCoords.X) && (Y == otherCoords.Y);
    }
}
