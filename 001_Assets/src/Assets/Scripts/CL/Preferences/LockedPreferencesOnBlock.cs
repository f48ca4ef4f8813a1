/*
 * Base store of per-sensor preferences, serialized through Json.NET and keyed by sensor code and
 * channel. Subclasses decide how entries are added. Lookups and channel moves each build a key
 * from the code and channel and go through the single PreferencesForSensors dictionary.
 */
using System.Collections.Generic;
using CL.Preferences;
using Newtonsoft.Json;

namespace Assets.Scripts.CL.Preferences
{
	public abstract class LockedPreferencesOnBlock<P> where P : SensorPreferences, new()
	{
		/// <summary>
		/// Separator that subclasses put between the sections they concatenate when saving, and
		/// split on again when loading.
		/// </summary>
		protected const string KEY_DELIMITER = "-KEY_DELIMITER-";
		/// <summary>
		/// Each key pairs a sensor code with a channel, so one sensor can hold a separate
		/// preference on each channel.
		/// </summary>
		[JsonProperty] 
		public Dictionary<SensorDataForPreferences, P> PreferencesForSensors { get; protected set; } =
			new Dictionary<SensorDataForPreferences, P>();
		
		public LockedPreferencesOnBlock()
		{ }

		private LockedPreferencesOnBlock(Dictionary<SensorDataForPreferences, P> preferencesForSensors)
		{
			PreferencesForSensors = preferencesForSensors;
		}

		public abstract void TryAddLockedPreference(P preference);
		
		/// <summary>
		/// Returns false with default(P) when nothing is stored for the code and channel, so
		/// callers must check isSuccessful before using the preference.
		/// </summary>
		public (bool isSuccessful, P preferences) TryGetPreference(string code, int channel)
		{
			var key = CreatePreferenceKey(code, channel);
			var preferenceGetting = TryGetPreference(key);
			return (preferenceGetting.Item1, preferenceGetting.Item2);
		}

		private (bool, P) TryGetPreference(SensorDataForPreferences key)
		{
			P foundPreference;
			var isFound = PreferencesForSensors.TryGetValue(key, out foundPreference);
			return (isFound, foundPreference);
		}

		/// <summary>
		/// Throws NullReferenceException when no preference exists for the code and channel. The
		/// stored value and its dictionary key both move to the new channel.
		/// </summary>
		public void UpdateChannel(string code, int channel, int newChannel)
		{
			var currentKey = CreatePreferenceKey(code, channel);
			var preferenceGetting = TryGetPreference(currentKey);
			var preference = preferenceGetting.Item2;
			preference.Channel = newChannel;
			PreferencesForSensors.Remove(currentKey);
			PreferencesForSensors[CreatePreferenceKey(code, newChannel)] = preference;
		}
		
		/// <summary>
		/// A fresh key is built on every call, so lookups depend on SensorDataForPreferences
		/// comparing by value rather than by reference.
		/// </summary>
		private SensorDataForPreferences CreatePreferenceKey(string code, int channel)
		{
			return new SensorDataForPreferences(code, channel);
		}
	}
}
