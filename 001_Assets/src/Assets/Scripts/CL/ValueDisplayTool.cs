/*
 * Tool that pins a value display at each click that finds data and keeps the list of pinned
 * displays. UpdateTool repositions them. Outside stream mode it first rereads every value from its
 * renderer at the stored point index.
 */
using System.Collections.Generic;
using Assets.Scripts.CL.GraphRendering;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class ValueDisplayTool : ValueDisplaySpawner
    {
        private List<ValueDisplay> fixedValueDisplays = new List<ValueDisplay>();


        protected override void OnClickedWithinZone(float xMaskRatio, float yMaskRatio)
        {
            (bool foundValue, ValueDisplay display) = TryCreateFixedValueDisplay(xMaskRatio, yMaskRatio);
            if (foundValue)
            {
                fixedValueDisplays.Add(display);
                UpdateTool();
            }
        }

        protected override void TryRemoveFixedDisplay(ValueDisplay display)
        {
            // Removing from the list first keeps it free of destroyed displays, whether the
            // removal came from this tool or from a close click.
            fixedValueDisplays.Remove(display);
            base.TryRemoveFixedDisplay(display);
        }

        public override void UpdateTool()
        {
            // In stream mode the stored values are kept and only the positions are updated.
            if (isStream)
            {
                UpdateDisplayPositions(fixedValueDisplays);
            }
            else
            {
                foreach (ValueDisplay display in fixedValueDisplays)
                {
                    TimeSliceData data = display.Data;
                    for (int i = 0; i < data.Values.Length; i++)
                    {
                        (long time, float abs, float rel) = data.Values[i].Item1.GetValueByPointIndex(data.PointIndex);
                        // Writes into the array of the display's own TimeSliceData, so the object
                        // later returned by GetTimeSliceDataSorted carries the refreshed values.
                        data.Values[i] = (data.Values[i].Item1, new NullableTimedValue(abs, rel), time);
                    }
                    display.UpdateDataValues(data);
                }
                UpdateDisplayPositions(fixedValueDisplays);
            }
        }

        public override void DestroyAllDisplays()
        {
            foreach (ValueDisplay display in fixedValueDisplays)
            {
                Destroy(display.gameObject);
            }

            fixedValueDisplays.Clear();
        }

        public override int GetSpawnedToolsCount()
        {
            return fixedValueDisplays.Count;
        }

        public override void ResetPositions()
        {
            
        }

        public List<TimeSliceData> GetTimeSliceDataSorted()
        {
            List<TimeSliceData> timeSliceData = new List<TimeSliceData>();
            foreach (ValueDisplay display in fixedValueDisplays)
            {
                timeSliceData.Add(display.Data);
            }
            
            // Sorted ascending by relative time; the list holds the displays' own TimeSliceData
            // objects, not copies.
            timeSliceData.Sort((x, y) => x.RelativeTime.CompareTo(y.RelativeTime));
            return timeSliceData;
        }
    }
}
