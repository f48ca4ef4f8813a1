/*
 * Vertical axis whose thickness sets the width of the axis line; it forwards value ranges to
 * VerticalAxisValues and can show or hide those labels.
 */
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class VerticalAxis : Axis
    {
        [SerializeField] private VerticalAxisValues axisValues;
        protected override AxisValues baseAxisValues => axisValues;

        public void SwitchAxisValues(bool show)
        {
            axisValues.gameObject.SetActive(show);
        }
        
        public void ShowMeasurementUnits(string text)
        {
            // The units text is set before the label is switched on, so it never appears with
            // stale text.
            measurementUnits.text = text;
            SwitchMeasurementUnits(true);
        }
        
        public void SetAxisValuesByRange(float min, float max, int amountOfLines)
        {
            axisValues.SetAxisValuesByRange(min, max, amountOfLines);
        }

        protected override void SetThickness(float thicknessPercent)
        {
            axisTransform.sizeDelta = new Vector2(GetThicknessByPercent(thicknessPercent), axisTransform.sizeDelta.y);
        }
    }
}
