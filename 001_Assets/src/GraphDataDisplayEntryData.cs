/*
 * Plain data for one row of a graph data display: sensor name and caption, the renderer colour, a
 * preformatted value string, and a type that the row GUI maps to a text colour. The constructor
 * routes through UpdateData, which sets every field.
 */
using UnityEngine;

public class GraphDataDisplayEntryData
{
    public enum ValueType
    {
        Label,
        Value,
        ValueRange
    }
    
    public string SensorName;
    public string SensorCaption;
    public Color RendererColor;
    public string Value;
    public ValueType Type;

    public GraphDataDisplayEntryData(string sensorName, string caption, Color rendererColor, string value, ValueType type)
    {
        UpdateData(sensorName, caption, rendererColor, value, type);
    }
    
    public void UpdateData(string sensorName, string caption, Color rendererColor, string value, ValueType type)
    {
        SensorName = sensorName;
        SensorCaption = caption;
        Value = value;
        Type = type;
        UpdateColor(rendererColor);
    }

    public void UpdateColor(Color rendererColor)
    {
        RendererColor = rendererColor;
    }
}
