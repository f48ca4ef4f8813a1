/*
 * One span of terrain columns between two heights. totalPoints counts both ends, so 10..19 gives
 * 10, and GetOffset runs from 0 at startPoint to 9/10 at endPoint. A height change under 0.01
 * counts as flat.
 */
using UnityEngine;

public class CurveSection
{
    public const float DELTA_EQUAL = 0.01f;
    internal float startHeight;
    internal float endHeight;
    internal int startPoint;
    internal int endPoint;

    public int totalPoints
    {
        get { return endPoint - startPoint + 1; }
    }

    public float Elevation
    {
        get { return endHeight - startHeight; }
    }

    public bool isFlat
    {
        get { return Mathf.Abs(Elevation) < DELTA_EQUAL; }
    }

    public float GetOffset(int x)
    {
        return (x - startPoint * 1f) / totalPoints;
    }

    public override string ToString()
    {
        return "section: " + startPoint + ":" + startHeight + "  >>> " + endPoint + ":" + endHeight;
    }
}
