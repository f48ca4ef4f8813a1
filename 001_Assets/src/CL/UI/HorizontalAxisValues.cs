/*
 * Builds horizontal axis labels from an array of times in seconds. Each value becomes a shortened
 * string, padded with invisible characters to a common width and placed in its own slot along the
 * axis. The finished list is then handed to the view to redraw.
 */
using System.Collections.Generic;
using UnityEngine;
using CL.GraphRendering.VisualGraphTools.WindowBackgroundTools;

namespace CL.UI {
    public class HorizontalAxisValues : AxisValues {

        private const string INVISIBLE_COLOR_OPENING = "<color=#00000000>";
        private const string COLOR_CLOSING = "</color>";

        public void SetAxisValuesFromArrays(float[] timesInSec, int amountOfLines, bool isWindowOnStart)
        {
            // When the counts differ, the method logs an error and returns, leaving the existing
            // labels untouched.
            if(timesInSec.Length != amountOfLines)
            {
                Debug.LogError("Can't assign this values to axis");
                return;
            }

            graphAxisValuesView.DataElements = new List<GraphAxisValueData>();
            
            float lineTotalWidth = 1 / ((float)amountOfLines + 1);
            for(int i = 0; i < amountOfLines; i++)
            {
                // Each slot is 1/(n+1) wide. For n = 3 a slot is 0.25 wide: i = 0 spans 0.875 to
                // 0.625, and i = 2 spans 0.375 to 0.125, so the slots run from right to left.
                float yCoord = 1f - 1 / ((float)amountOfLines + 1) * (i + HALF);
                float yCoord2 = yCoord - lineTotalWidth;

                Vector2 horizontalAxisStart = new Vector2(yCoord, 0);
                Vector2 horizontalAxisEnd = new Vector2(yCoord2, 0);

                // Reading the array backwards gives the rightmost slot the last time, so the times
                // appear left to right in array order.
                float value = timesInSec[amountOfLines - 1 - i];

                string sValue = FloatShortener.GetShortStringFromFloat(value, 3);
                int iValue = 0;
                // iValue is the expected label length: the count of integer digits, with three
                // more added when isWindowOnStart is false.
                if(value < 10)
                {
                    iValue = 1;
                } 
                else if(value < 100)
                {
                    iValue = 2;
                }
                else if(value < 1000)
                {
                    iValue = 3;
                }
                else if(value < 10000)
                {
                    iValue = 4;
                }
                else
                {
                    iValue = 5;
                }
                if(!isWindowOnStart)
                {
                    iValue += 3;
                }

                // Only gaps of one or three characters are padded. The padding is fully
                // transparent, so it takes up space without showing; any other gap is left as it
                // is.
                int diff = iValue - sValue.Length;
                if (diff == 1)
                {//Нужно выровнять количество символов, чтобы текст легко форматировать на Канвасе. Например: 0.2 -> 0.20 и 2 -> 2.0
                    sValue += INVISIBLE_COLOR_OPENING + "0" + COLOR_CLOSING;
                }
                else if (diff == 3)
                {
                    sValue += INVISIBLE_COLOR_OPENING + ",00" + COLOR_CLOSING;
                }
                
                graphAxisValuesView.DataElements.Add(new GraphAxisValueData(sValue, horizontalAxisStart, horizontalAxisEnd, GetOffsetCoeffs(), false));
            }

            graphAxisValuesView.UpdateView();
        }

        private Vector2 GetOffsetCoeffs() {
            return new Vector2(0, 1);
        }
    }
}
