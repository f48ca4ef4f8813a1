/*
 * Stream processor for one sensor channel that turns each batch of raw values into a timestamped
 * pool and publishes it to every subscribed reader. Readers are added through TryAddEntriesPool.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.CL.SensorOutputProcessing
{
	public class SensorOutputStreamProcessor : SensorOutputProcessor
	{
		public SensorOutputStreamProcessor(string sensorID, int channel) : base(sensorID, channel)
		{ }

		/// <summary>
		/// Starts with a no-op handler so the event can be raised without a null check, even when
		/// no reader is subscribed.
		/// </summary>
		private event Action<SensorTimedValuePool> GotNewValuePool = _ => { };

		private void SubscribeToGettingValues(Action<SensorTimedValuePool> callback)
		{
			GotNewValuePool += callback;
		}

		private void UnsubscribeFromGettingValues(Action<SensorTimedValuePool> callback)
		{
			GotNewValuePool -= callback;
		}

		protected override void SubscribeOnAddingReader(WidgetValuesHolderReal reader)
		{
			SubscribeToGettingValues(reader.TryAddEntriesPool);
		}
		
		protected override void UnSubscribeOnAddingReader(WidgetValuesHolderReal reader)
		{
			UnsubscribeFromGettingValues(reader.TryAddEntriesPool);
		}
		
		protected override void ProcessRawValues(SensorOutputData sensorOutputData)
		{
			AddValuesPool(sensorOutputData.Values);
		}

		private void AddValuesPool(List<float> values)
		{
			// Spreads the batch evenly over the time since the last batch, with the newest value
			// stamped at now. For 4 values arriving 200 ms after the previous batch, the step is
			// 50 ms and the stamps are now-150, now-100, now-50 and now. An empty batch skips the
			// loop and still publishes an empty pool.
			var now = DateTimeOffset.Now.ToUnixTimeMilliseconds();
			var timePeriodSinceLastTime = now - lastTimeGotValues;
			var valuesCount = values.Count;
			var timeBetweenEntries = (float) timePeriodSinceLastTime / valuesCount;
			var dates = new List<long>();
			var newValues = new List<float>();
			for (var i = 0; i < valuesCount; i++)
			{
				newValues.Add(values[i]);
				var dateOfPreviousValue = now - (long)(timeBetweenEntries * (valuesCount - 1 - i));
				dates.Add(dateOfPreviousValue);
			}
			GotNewValuePool(new SensorTimedValuePool(SensorDataForWidget, newValues, dates));
			// Resets the reference time after publishing, so the next batch measures its interval
			// from this one.
			SetLastTimeGotValueToNow();
		}
	}
}
