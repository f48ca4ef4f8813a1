/*
 * Turns each raw batch of sensor values into a timed pool and broadcasts it through
 * SensorGraphConnector. Timestamps are spread evenly over the time since the previous batch.
 * Batches are dropped while no reader is registered. lastTimeGotPool is the shared clock: it is
 * set 300 ms in the past when the first reader is added and reset to now after each broadcast.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.CL.SensorOutputProcessing
{
    public class SensorOutputProcessorRaw : SensorOutputProcessor
    {
        private long lastTimeGotPool;
        
        public SensorOutputProcessorRaw(string sensorID, int hardwarePort)
        {
            SensorDataForWidget = new SensorDataForWidget(sensorID, hardwarePort);
        }
        
        public override bool TryAddReader(WidgetValuesHolder reader)
        {
            if (base.TryAddReader(reader))
            {
                // Seeding the clock at 300 ms before now gives the first batch a finite span,
                // instead of the time since some earlier batch.
                if (readers.Count == 1)
                {
                    lastTimeGotPool = DateTimeOffset.Now.ToUnixTimeMilliseconds() - 300;
                }
                return true;
            }
            return false;
        }

        public override void OnValueUpdated(SensorOutputData sensorOutputData)
        {
            if (readers.Count > 0)
            {
                AddValuesPool(sensorOutputData.Values);
            }
        }

        private void ResetLastTimeGotValue()
        {
            lastTimeGotPool = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }

        private void AddValuesPool(List<float> values)
        {
            long nowTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            long timeDiff = nowTime - lastTimeGotPool;
            int amountOfValues = values.Count;
            // Example: 100 ms since the last pool and 4 values give a step of 25. The timestamps
            // become now−100, now−75, now−50 and now−25, so the newest value sits one step before
            // now. With no values the loop does nothing and an empty pool is still broadcast.
            float step = (float)timeDiff / amountOfValues;
            List<long> timestamps = new List<long>();
            List<float> valuesFL = new List<float>();
            for (int i = 0; i < amountOfValues; i++)
            {
                valuesFL.Add(values[i]);
                timestamps.Add(nowTime - (long)(step * (amountOfValues - i)));
            }
            
            SensorGraphConnector.Instance.BroadcastValuePoolFromProcessor(new SensorTimedValuePool(SensorDataForWidget, valuesFL, timestamps));
            ResetLastTimeGotValue();
        }

    }
}
