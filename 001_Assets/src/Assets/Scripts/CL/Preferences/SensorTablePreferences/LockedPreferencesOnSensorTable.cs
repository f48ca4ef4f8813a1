/*
 * Preferences locked on the sensor table: per-sensor entries keyed by code and channel, plus one
 * table-wide SensorTablePreference. The store is written out as a single string that a static
 * method builds, and read back from a list of saved strings by a second static method.
 * UpdateChannel does nothing when no preference exists for the code and channel. Adding a
 * preference never replaces an existing entry with the same key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CL.Preferences;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.CL.Preferences.SensorTablePreferences
{
	public class LockedPreferencesOnSensorTable : LockedPreferencesOnBlock<SensorPreferencesOnTable>
	{
		/// <summary>
		/// Prefix that marks this store's entry among the other strings passed to
		/// TryGetLockedPreferencesFromData.
		/// </summary>
		private const string LOCKED_SENSOR_TABLE_PREFERENCES_KEY = "LOCKED_SENSOR_TABLE_PREFERENCES_KEY";

		/// <summary>
		/// Table-wide settings, separate from the per-sensor entries; UpdateFrequency writes to it,
		/// not to any SensorPreferencesOnTable.
		/// </summary>
		[JsonProperty]
		public SensorTablePreference sensorTablePreference { get; private set; } = new SensorTablePreference();
		
		public LockedPreferencesOnSensorTable()
		{ }

		private LockedPreferencesOnSensorTable
			(Dictionary<SensorDataForPreferences, SensorPreferencesOnTable> preferencesForSensors,
				SensorTablePreference sensorTablePreference)
		{
			PreferencesForSensors = preferencesForSensors;
			this.sensorTablePreference = sensorTablePreference;
		}

		public override void TryAddLockedPreference(SensorPreferencesOnTable preference)
		{
			// TryAdd keeps the first preference for a code and channel pair; a later one with the
			// same pair is silently ignored.
			PreferencesForSensors
				.TryAdd(new SensorDataForPreferences(preference.SensorCode, preference.Channel), preference);
		}

		public (bool isSuccessful, SensorPreferencesOnTable preferences) TryGetPreference(string code, int channel)
		{
			var key = CreatePreferenceKey(code, channel);
			var preferenceGetting = TryGetPreference(key);
			return (preferenceGetting.Item1, preferenceGetting.Item2);
		}

		private (bool, SensorPreferencesOnTable) TryGetPreference(SensorDataForPreferences key)
		{
			SensorPreferencesOnTable foundPreference;
			var isFound = PreferencesForSensors.TryGetValue(key, out foundPreference);
			return (isFound, foundPreference);
		}

		/// <summary>
		/// The key and the stored Channel both change, so a later lookup by the new channel finds
		/// the same object and the old channel finds nothing.
		/// </summary>
		public void UpdateChannel(string code, int channel, int newChannel)
		{
			var currentKey = CreatePreferenceKey(code, channel);
			var preferenceGetting = TryGetPreference(currentKey);
			if (!preferenceGetting.Item1)
				return;
			var preference = preferenceGetting.Item2;
			PreferencesForSensors.Remove(currentKey);
			preference.Channel = newChannel;
			PreferencesForSensors[CreatePreferenceKey(code, newChannel)] = preference;
		}

		public void UpdateFrequency(int frequency)
		{
			this.sensorTablePreference.Frequency = frequency;
		}
		
		private SensorDataForPreferences CreatePreferenceKey(string code, int channel)
		{
			return new SensorDataForPreferences(code, channel);
		}

		/// <summary>
		/// Produces KEY + delimiter + JSON list of the sensor preferences + delimiter + JSON of the
		/// table preference. Splitting on the delimiter therefore yields three parts: the key, the
		/// list and the table settings. Only the dictionary values are written, since each value
		/// carries its own code and channel to rebuild its key.
		/// </summary>
		public static string PrepareAndGetLockedPreferencesForSaving(LockedPreferencesOnSensorTable preferences)
		{
			var sensorTablePreferencesJson = JsonConvert.SerializeObject(preferences.PreferencesForSensors.Values.ToList());
			var sensorTablePreferencesJsonWithKey = LOCKED_SENSOR_TABLE_PREFERENCES_KEY + KEY_DELIMITER + sensorTablePreferencesJson;
			var sensorTableSetupJson = JsonConvert.SerializeObject(preferences.sensorTablePreference);
			var sensorTableSetupJsonWithKey = KEY_DELIMITER + sensorTableSetupJson;
			return sensorTablePreferencesJsonWithKey + sensorTableSetupJsonWithKey;
		}
		
		public static (bool, LockedPreferencesOnSensorTable) TryGetLockedPreferencesFromData(List<string> data)
		{
			// Only the first string that starts with the key is used; without one, the method
			// returns (false, null).
			var keyPreferenceIndex = data.FindIndex(entry => entry.StartsWith(LOCKED_SENSOR_TABLE_PREFERENCES_KEY));
			if (keyPreferenceIndex == -1)
				return (false, null);
			var preferencesJson = data[keyPreferenceIndex];
			try
			{
				// Part 0 is the key, part 1 the sensor list and part 2 the table settings,
				// matching the layout written by PrepareAndGetLockedPreferencesForSaving.
				var preferencesJsonSplit = preferencesJson.Split(KEY_DELIMITER);
				var sensorPreferences = JsonConvert.DeserializeObject<List<SensorPreferencesOnTable>>(preferencesJsonSplit[1]);
				var preferencesForSensors = new Dictionary<SensorDataForPreferences, SensorPreferencesOnTable>();
				foreach (var preference in sensorPreferences)
				{
					// Duplicate code and channel pairs in the saved list keep the first
					// occurrence, as TryAddLockedPreference does.
					preferencesForSensors.TryAdd(new SensorDataForPreferences(preference.SensorCode, preference.Channel), preference);
				}
				var sensorTablePreference = JsonConvert.DeserializeObject<SensorTablePreference>(preferencesJsonSplit[2]);
				return (true, new LockedPreferencesOnSensorTable(preferencesForSensors, sensorTablePreference));
			}
			catch (Exception e)
			{
				Debug.Log("Не удалось десериализовать данные о предпочтениях датчика на сенсорной таблице: " + e.Message);
				return (false, null);
			}
		}
	}
}
