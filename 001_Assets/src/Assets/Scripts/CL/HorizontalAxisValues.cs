/*
 * Builds the time labels under a graph's horizontal axis. Each label gets a normalized horizontal
 * anchor range, either spaced evenly across the width or placed at given positions, and a text
 * made from a time value times a multiplier. Anchors and values are both filled in reverse, so the
 * last time value lands at anchor index 0, which lies at the right. Labels are padded with
 * transparent characters so their visible digits keep a steady width.
 */
using CL.GraphRendering.VisualGraphTools.WindowBackgroundTools;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class HorizontalAxisValues : AxisValues {

        /// <summary>
        /// Each pair is the (min, max) anchor in normalized width; y stays 0.
        /// </summary>
        private List<(Vector2, Vector2)> anchors = new List<(Vector2, Vector2)>();
        private bool anchorsFromPositions;

        /// <summary>
        /// The zero alpha in this rich-text color tag makes the padding take up space without
        /// showing.
        /// </summary>
        private const string INVISIBLE_COLOR_OPENING = "<color=#00000000>";
        private const string COLOR_CLOSING = "</color>";

        public void SetAxisValuesFromArrays(float[] timesInMS, int lineCount, bool isWindowOnStart, float multiplier) {
            // The count check guards FillDataElements, which reads exactly lineCount entries.
            if (timesInMS.Length != lineCount) {
                Debug.LogError("Can't assign this values to axis");
                return;
            }
            graphAxisValuesView.DataElements.Clear();
            SetAnchors(lineCount);
            FillDataElements(timesInMS, lineCount, isWindowOnStart, multiplier);
            graphAxisValuesView.UpdateView();
        }

        private void SetAnchors(int lineCount) {
            // Anchors are only rebuilt when the line count changes or when they were last set from
            // custom positions.
            if (anchors.Count != lineCount || anchorsFromPositions) {
                anchorsFromPositions = false;
                anchors.Clear();
                // For lineCount 5 the step is 0.25, giving anchors 1, 0.75, 0.5, 0.25 and 0, each
                // spanning 0.125 to either side, so the first runs from 0.875 to 1.125.
                float distanceBetweenAnchors = 1f / (lineCount - 1);
                float halfLabelWidth = distanceBetweenAnchors * 0.5f;
                for (int j = 0; j < lineCount; j++) {
                    float anchor = 1f - j * distanceBetweenAnchors;
                    float rightEdge = anchor + halfLabelWidth;
                    float leftEdge = anchor - halfLabelWidth;

                    Vector2 maxAnchor = new Vector2(rightEdge, 0);
                    Vector2 minAnchor = new Vector2(leftEdge, 0);
                    anchors.Add((minAnchor, maxAnchor));
                }
            }
        }

        public void SetAxisValuesAndPositions(List<float> positions, List<long> timesInMS, bool isWindowOnStart, float multiplier) {
            graphAxisValuesView.DataElements.Clear();
            SetAnchorsFromPositions(positions);
            // Labels here are always formatted with isWindowOnStart set to true, whatever the
            // argument.
            FillDataElements(timesInMS, true, multiplier);
            graphAxisValuesView.UpdateView();
        }

        private void SetAnchorsFromPositions(List<float> positions) {
            anchors.Clear();
            anchorsFromPositions = true;
            // Custom-placed labels each get a fixed width of 0.1.
            float halfLabelWidth = 0.1f * 0.5f;
            // Walking positions backwards matches the reversed reading in FillDataElements, so
            // positions[k] pairs with timesInMS[k]. timesInMS must not have more entries than
            // positions, or anchors[index] fails.
            for (int j = positions.Count - 1; j >= 0; j--) {
                float anchor = positions[j];
                float rightEdge = anchor + halfLabelWidth;
                float leftEdge = anchor - halfLabelWidth;

                Vector2 maxAnchor = new Vector2(rightEdge, 0);
                Vector2 minAnchor = new Vector2(leftEdge, 0);
                anchors.Add((minAnchor, maxAnchor));
            }
        }

        private void FillDataElements(float[] timesInMS, int lineCount, bool isWindowOnStart, float multiplier) {
            for (int i = 0; i < lineCount; i++) {
                // Index 0 takes the last time and the rightmost anchor, so times in ascending
                // order run from left to right.
                float timeMS = timesInMS[lineCount - 1 - i];
                float secValue = multiplier * timeMS;
                string valueText = GetStringForValue(secValue, isWindowOnStart);

                AddDataElement(i, valueText);
            }
        }

        private void FillDataElements(List<long> timesInMS, bool isWindowOnStart, float multiplier) {
            for (int i = 0; i < timesInMS.Count; i++) {
                long timeMS = timesInMS[timesInMS.Count - 1 - i];
                float secValue = multiplier * timeMS;
                string valueText = GetStringForValue(secValue, isWindowOnStart);

                AddDataElement(i, valueText);
            }
        }

        private void AddDataElement(int index, string valueText) {
            // The max anchor is passed before the min anchor.
            graphAxisValuesView.DataElements.Add(new GraphAxisValueData(valueText, anchors[index].Item2, anchors[index].Item1, GetOffsetCoeffs(), false));
        }

        private string GetStringForValue(float value, bool isWindowOnStart) {
            string floatStr = FloatShortener.GetShortStringFromFloat(value, 3);

            int neededLength = 0;

            // neededLength counts integer digits, capped at 5; when isWindowOnStart is false, 3
            // more characters are expected for the decimal part.
            if (value < 10) {
                neededLength = 1;
            } else if (value < 100) {
                neededLength = 2;
            } else if (value < 1000) {
                neededLength = 3;
            } else if (value < 10000) {
                neededLength = 4;
            } else {
                neededLength = 5;
            }
            if(!isWindowOnStart) {
                neededLength += 3;
            }

            int addedLength = neededLength - floatStr.Length;

            // Only a shortfall of 1 or 3 characters is padded. For example, with isWindowOnStart
            // false and value 5 shortened to "5", neededLength is 4, so an invisible ",00" is
            // appended. Any other shortfall leaves the text as it is.
            switch(addedLength) {
                case 1:
                    floatStr += INVISIBLE_COLOR_OPENING + "0" + COLOR_CLOSING;
                    break;
                case 3:
                    floatStr += INVISIBLE_COLOR_OPENING + ",00" + COLOR_CLOSING;
                    break;
            }
            return floatStr;
        }


        private Vector2 GetOffsetCoeffs() {
            return new Vector2(0, 1);
        }
    }
}
