using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws the latest values as a line of bufferSize points, lineXscale apart, heights scaled by
/// lineYscale and capped at maxY. Turned off, the line is hidden.
/// </summary>
public class Oscillograph : MonoBehaviour
{
    [SerializeField] protected LineRenderer lineRender;
    [SerializeField] protected int bufferSize = 128;
    [SerializeField] protected float lineXscale = 1f;
    [SerializeField] protected float lineYscale = 1f;
    [SerializeField] protected float maxY = 100f;

    public bool isActive = true;

    protected Vector3[] points;

    private bool turnedOff;

    public virtual bool isTurnOff
    {
        get => turnedOff;
        set
        {
            turnedOff = value;
            lineRender.enabled = !value;
        }
    }

    /// <summary>
    /// Shows the last bufferSize values, the newest at the right.
    /// </summary>
    protected virtual void AddValues(List<double> values)
    {
        int first = Mathf.Max(0, values.Count - bufferSize);
        for (int i = first; i < values.Count; i++)
        {
            int bufferIndx = i - first;
            points[bufferIndx] = new Vector3(bufferIndx * lineXscale, Mathf.Min(maxY, (float)values[i] * lineYscale), 0);
        }
        lineRender.SetPositions(points);
    }
}
