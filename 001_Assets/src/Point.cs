/*
 * Serializable 2D point with subtraction. / gives the angle of p1-p2 in degrees, and % gives its
 * slope; a y difference near zero gives angle 0, and an x difference near zero gives slope 1.
 */
using System;
using UnityEngine;

[Serializable]
public class Point
{
    public const float TOLERANCE = 0.001f;
    [SerializeField] internal float x;
    [SerializeField] internal float y;

    public static Point operator -(Point p1, Point p2)
    {
        return new Point {x = p1.x - p2.x, y = p1.y - p2.y};
    }

    /// <summary>
    /// Угол между векторами
    /// </summary>
    public static float operator /(Point p1, Point p2)
    {

        Point p = p1 - p2;
        return Mathf.Abs(p.y) < TOLERANCE
            ? 0
            : Mathf.Atan2(p.y, p.x) * Mathf.Rad2Deg;
    }

    public static float operator %(Point p1, Point p2)
    {

        Point p = p1 - p2;
        // For example, (4,2) % (0,0) = 0.5, while a vertical difference returns 1.
        return Mathf.Abs(p.x) > TOLERANCE
            ? p.y / p.x
            : 1;
    }

    public override string ToString()
    {
        return "x: " + x + " , y:" + y;
    }
}
