/*
 * Lays out amountOfLines + 1 value labels on the vertical axis, from max at the top to min at the
 * bottom, and places the zero dash when the range includes zero. Each label gets anchors centred
 * on its line, then shifted up by an offset that grows with the line index. The view is redrawn
 * once, after all labels are added.
 */
using System.Collections.Generic;
using CL.GraphRendering.VisualGraphTools.WindowBackgroundTools;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class VerticalAxisValues : AxisValues
    {
        [SerializeField] private RectTransform zeroDash;

        private const float COEFF_FOR_OFFSET = 5.0f;
        
        private int amountOfLines;
        
        private const float TOLERANCE = 0.00001f;
        
        public void SetAxisValuesByRange(float min, float max, int amountOfLines)
        {
            this.amountOfLines = amountOfLines;
            UpdateAxisValuesByRange(min, max);
        }
    
        private void UpdateAxisValuesByRange(float min, float max)
        {
            graphAxisValuesView.DataElements = new List<GraphAxisValueData>();
            
            // For min -10, max 10 and 4 lines: a step of 5 gives labels 10, 5, 0, -5, -10 at
            // anchor centres 1, 0.75, 0.5, 0.25 and 0, each spanning ±0.125; the zero dash sits at
            // (0 + 10) / 20 = 0.5.
            float anchorAdjustmentPerLine = 1.0f / amountOfLines;
            float halfLineSpacing = anchorAdjustmentPerLine * 0.5f;
            // COEFF_FOR_OFFSET is scaled by the axis length and divided over the lines;
            // CalculateOffsetForAnchors adds half of it per index.
            float offsetPerLine = COEFF_FOR_OFFSET / lengthOfAxis / amountOfLines;
        
            float range = max - min;
            float valueStep = range / amountOfLines;

            float zeroDashAnchors = 0;
            
            bool isInBorders;
            if (min <= 0 && 0 <= max)
            {
                isInBorders = true;

                zeroDashAnchors = (0 - min) / range;

                zeroDash.anchorMax = new Vector2(0.5f, zeroDashAnchors);
                zeroDash.anchorMin = new Vector2(0.5f, zeroDashAnchors);
                
                zeroDash.gameObject.SetActive(true);
            }
            else
            {
                isInBorders = false;
                zeroDash.gameObject.SetActive(false);
            }
                
            bool isUsedZeroDash = false;
            for (int i = 0; i <= amountOfLines; i++)
            {
                float value = max - valueStep * i;

                bool useAsZeroDash = false;
                // The tolerance absorbs float error from max - valueStep * i; only the first label
                // near zero is flagged.
                if (isInBorders && !isUsedZeroDash && Mathf.Abs(value) < TOLERANCE)
                {
                    isUsedZeroDash = true;
                    useAsZeroDash = true;
                }
                
                float origAnchorsPos = 1.0f - i * anchorAdjustmentPerLine;
                float anchorMax = origAnchorsPos + halfLineSpacing;
                float anchorMin = origAnchorsPos - halfLineSpacing;

                (anchorMax, anchorMin) = CalculateOffsetForAnchors(i, offsetPerLine, anchorMax, anchorMin);
                
                Vector2 valueMarginRightTop = new Vector2(0, anchorMax);
                Vector2 valueMarginLeftBottom = new Vector2(0, anchorMin);
                graphAxisValuesView.DataElements.Add(new GraphAxisValueData(FloatShortener.GetShortStringFromFloat(value, 3),
                    valueMarginRightTop, valueMarginLeftBottom, GetOffsetCoeffs(), useAsZeroDash));
            }

            // Labels were added straight to DataElements, so the view is redrawn explicitly.
            graphAxisValuesView.UpdateView();
        }

        private (float adjustedMaxAnchors, float adjustedMinAnchors) CalculateOffsetForAnchors(int index, float anchorAdjustmentPerLine,
            float anchorMax, float anchorMin)
        {
            float offset = anchorAdjustmentPerLine * index * 0.5f;

            anchorMax += offset;
            anchorMin += offset;
            
            return (anchorMax, anchorMin);
        }
        
        private Vector2 GetOffsetCoeffs()
        {
            return new Vector2(1, 0);
        }
    }
}
