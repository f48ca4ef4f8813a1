/*
 * Holds one axis label's text, its anchor maximum and minimum, coefficients that GraphAxisValueGUI
 * multiplies into the label's base offsets, and a highlight flag; the constructor copies each
 * argument into its public field.
 */
using UnityEngine;

namespace CL.GraphRendering.VisualGraphTools.WindowBackgroundTools
{
    public class GraphAxisValueData
    {
        public string Text;
        public Vector2 AnchorValuesMax;
        public Vector2 AnchorValuesMin;
        public Vector2 OffsetCoeffs;
        public bool ShouldBeHighlighted;

        public GraphAxisValueData(string text, Vector2 anchorValuesMax, Vector2 anchorValuesMin, Vector2 offsetCoeffs, bool shouldBeHighlighted)
        {
            Text = text;
            AnchorValuesMax = anchorValuesMax;
            AnchorValuesMin = anchorValuesMin;
            OffsetCoeffs = offsetCoeffs;
            ShouldBeHighlighted = shouldBeHighlighted;
        }
    }
}
