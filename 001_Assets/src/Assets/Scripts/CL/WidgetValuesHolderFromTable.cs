/*
 * Presents a fixed table of time/value pairs as a stream source for a graph widget. The
 * constructor stamps the current time as the measurement start, computes the value range, converts
 * each pair into the inherited times and values lists, derives an id from the block and row
 * indices, and builds the ChosenSensorData from that id and range. Because IsPacket is false, the
 * packet accessors only log an error and return nulls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class WidgetValuesHolderFromTable : WidgetValuesHolderFromPairs
    {
        List<NullableTimedValue> pairs;
        long measurementStartTime;
        
        string caption;
        string label;
        bool isSloped;
        Vector2 valueRange;
        
        const string FROM_CUSTOM_TABLE_MARK = "FROM_CUSTOM_TABLE";
        string units;
        ChosenSensorData sensorData;
        string id;

        public override long GetMeasurementStartTime() 
        {
            return measurementStartTime;
        }

        public override bool IsPacket => false;

        /// <summary>
        /// Table values are a stream, never a packet, as for slices in stream mode.
        /// </summary>
        public override SensorTimedPacket GetPacketFromPairs()
        {
            Debug.LogError("Tried to get packet from table values!");
            return null;
        }

        public override (List<long>, List<float?>) GetResampledPacketFromPairs()
        {
            Debug.LogError("Tried to get packet from table values!");
            return (null, null);
        }
        
        public override string GetCaptionAndUnits()
        {
            return caption + ", " + units;
        }

        public override string GetLabel()
        {
            return label;
        }
        

        public override string GetCaption()
        {
            return caption;
        }

        
        public override bool IsSloped => isSloped;

        public override Vector2 GetValueRange()
        {
            return valueRange;
        }

        public override ChosenSensorData GetChosenSensorData()
        {
            return sensorData;
        }

        public override bool CompareParents(WidgetValuesHolderFromPairs other)
        {
            // Two table holders count as the same parent when their ids match, meaning the same
            // block hash and the same abscissa and ordinate row indices.
            return other is WidgetValuesHolderFromTable otherTyped && otherTyped.id == id;
        }

        public WidgetValuesHolderFromTable(string caption, string units, string label, bool isSloped, List<NullableTimedValue> pairs, Block block, int abscissaRowIndex, int ordinataRowIndex)
        {
            this.caption = caption;
            this.label = label;
            this.isSloped = isSloped;
            this.pairs = pairs;
            this.units = units;
            // Table times are relative, so they are anchored to the moment the holder is built.
            measurementStartTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            // Order matters here: InitChosenSensorData reads valueRange and id, so both must be
            // set before it runs.
            SetValueRange();
            InitCollections();
            InitID(block, abscissaRowIndex, ordinataRowIndex);
            InitChosenSensorData();
        }

        void InitCollections()
        {
            times = new List<long>();
            values = new List<float?>();
            foreach (var pair in pairs)
            {
                // Each pair's Time is scaled by 1000 and added to the start. For example, Time 1.5
                // with a start of 10,000 gives 11,500. Null values are kept as null gaps.
                times.Add(measurementStartTime + (long)(pair.Time * 1000f));
                values.Add(pair.Value);
            }
        }

        void InitID(Block block, int abscissaRowIndex, int ordinataRowIndex)
        {
            // Example: block hash 42 with rows 0 and 3 gives "42_0_3".
            id = $"{block.GetHashCode()}_{abscissaRowIndex}_{ordinataRowIndex}";
        }

        void InitChosenSensorData()
        {
            // The sensor entry is keyed by this holder's own hash code and marked with
            // FROM_CUSTOM_TABLE_MARK.
            var widgetStorableData = new SensorDataForWidget(GetHashCode().ToString(), 
                FROM_CUSTOM_TABLE_MARK, -1, false);
            var measurementMetadata = new MeasurementMetadata(id, GetCaption(), units, 
                GetLabel(), valueRange.x, valueRange.y, 0, 0);
            sensorData = new ChosenSensorData(GraphRendering.ValueTypes.LoadedFromTable,
                Database.DataRepository.Instance.CurrentSessionID,
                widgetStorableData, -1, id, measurementMetadata);
        }
        
        void SetValueRange()
        {
            // Both bounds start at 0, so the range always contains 0. Values 2 and 4 give (0, 4),
            // and values 3, -2 and 5 give (-2, 5). Pairs without a value are ignored, and an empty
            // table gives (0, 0).
            float min = 0f;
            float max = 0f;
            for (int i = 0; i < pairs.Count; i++)
            {
                if (pairs[i].HasValue())
                {
                    float currentValue = pairs[i].Value.Value;
                    if (currentValue < min)
                        min = currentValue;
                    else if (currentValue > max)
                        max = currentValue;
                }
            }
            valueRange = new Vector2(min, max);
        }
         
    }
}
