/*
 * Holds locked graph-block preferences: one SensorPreferenceOnGraph per sensor code and channel
 * pair, plus one GraphPreference for the whole block. The Update methods build a key from code and
 * channel, look up that sensor's entry and change one field on it in place. Saving writes the
 * sensor entries and the graph entry as two JSON parts after a key prefix, separated by
 * KEY_DELIMITER. Loading finds the string with that prefix in a list, splits it and rebuilds the
 * dictionary from each sensor's code and channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.CL.Preferences;
using CL.Blocks.Graph.GraphConfigurations;
using CL.Preferences.GraphPreferences;
using Newtonsoft.Json;
using UnityEngine;

namespace CL.Preferences
{
    public class LockedPreferencesOnGraph : LockedPreferencesOnBlock<SensorPreferenceOnGraph>
    {
        /// <summary>
        /// Marks the graph entry among saved strings; TryGetLockedPreferencesFromData finds it with
        /// StartsWith.
        /// </summary>
        private const string LOCKED_GRAPH_PREFERENCES_KEY = "LOCKED_GRAPH_PREFERENCES_KEY";
        public GraphPreference GraphPreference { get; private set; } = new GraphPreference();

        public LockedPreferencesOnGraph()
        {
        }

        /// <summary>
        /// Used only by TryGetLockedPreferencesFromData to build an instance from the rebuilt
        /// dictionary and the loaded graph preference.
        /// </summary>
        private LockedPreferencesOnGraph(Dictionary<SensorDataForPreferences, SensorPreferenceOnGraph> preferencesForSensors, GraphPreference graphPreference)
        {
            PreferencesForSensors = preferencesForSensors;
            GraphPreference = graphPreference;
        }

        /// <summary>
        /// TryAdd keeps the first preference for a code and channel pair; later ones with the same
        /// pair are ignored, not merged.
        /// </summary>
        public override void TryAddLockedPreference(SensorPreferenceOnGraph preference)
        {
            PreferencesForSensors.TryAdd(new SensorDataForPreferences(preference.SensorCode, preference.Channel),
                preference);
        }

        private (bool, SensorPreferenceOnGraph) TryGetPreference(SensorDataForPreferences preferenceKey)
        {
            return (PreferencesForSensors.TryGetValue(preferenceKey, out var preference), preference);
        }

        /// <summary>
        /// This setter and the other single-field setters below expect an entry for code and
        /// channel to exist already. They use the looked-up value without checking the found flag.
        /// </summary>
        public void UpdateThicknessDashLine(string code, int channel, float thickness)
        {
            var preferenceKey = CreatePreferenceKey(code, channel);
            var lockedPreference = TryGetPreference(preferenceKey).Item2;
            lockedPreference.WidthDashedLines = thickness;
        }

        public void UpdateThicknessAxisLine(string code, int channel, float thickness)
        {
            var preferenceKey = CreatePreferenceKey(code, channel);
            var lockedPreference = TryGetPreference(preferenceKey).Item2;
            lockedPreference.WidthAxis = thickness;
        }

        public void UpdateThicknessRender(string code, int channel, float thickness)
        {
            var preferenceKey = CreatePreferenceKey(code, channel);
            var lockedPreference = TryGetPreference(preferenceKey).Item2;
            lockedPreference.WidthRenderer = thickness;
        }

        public void UpdateTimePeriod(string code, int channel, int timePeriod)
        {
            var preferenceKey = CreatePreferenceKey(code, channel);
            var lockedPreference = TryGetPreference(preferenceKey).Item2;
            lockedPreference.XTimePeriod = timePeriod;
        }

        public void UpdateFrequencyX(string code, int channel, int frequencyX)
        {
            var preferenceKey = CreatePreferenceKey(code, channel);
            var lockedPreference = TryGetPreference(preferenceKey).Item2;
            lockedPreference.FrequencyX = frequencyX;
        }

        public void UpdateFrequencyY(string code, int channel, int frequencyY)
        {
            var preferenceKey = CreatePreferenceKey(code, channel);
            var lockedPreference = TryGetPreference(preferenceKey).Item2;
            lockedPreference.FrequencyY = frequencyY;
        }

        /// <summary>
        /// Clears the flag on every sensor first, so at most one sensor sits on the secondary axis.
        /// Example: with sensors A and B and A flagged, a call for B with true leaves only B
        /// flagged; an unknown key leaves no sensor flagged.
        /// </summary>
        public void UpdateStateOfPlacingAtSecondaryAxis(string code, int channel, bool isNeedToPlaceAtSecondaryAxis)
        {
            foreach (var preference in PreferencesForSensors.Values)
            {
                preference.IsNeedToPlaceAtSecondaryAxis = false;
            }

            var preferenceKey = CreatePreferenceKey(code, channel);
            var (hasPreference, lockedPreference) = TryGetPreference(preferenceKey);
            if (hasPreference)
            {
                lockedPreference.IsNeedToPlaceAtSecondaryAxis = isNeedToPlaceAtSecondaryAxis;
            }
        }

        public void UpdateRendererSloping(string code, int channel, bool isSloped)
        {
            var preferenceKey = CreatePreferenceKey(code, channel);
            var lockedPreference = TryGetPreference(preferenceKey).Item2;
            lockedPreference.IsSloped = isSloped;
        }

        public void UpdateStateOfFullscreenMode(bool fullscreenMode)
        {
            GraphPreference.IsFullscreen = fullscreenMode;
        }

        private SensorDataForPreferences CreatePreferenceKey(string code, int channel)
        {
            return new SensorDataForPreferences(code, channel);
        }

        /// <summary>
        /// The output is the key, a delimiter, a JSON array of sensor preferences, another
        /// delimiter, then the JSON of the graph preference. Only the values are written; their
        /// keys are rebuilt from SensorCode and Channel on load.
        /// </summary>
        public static string PrepareAndGetLockedPreferencesForSaving(LockedPreferencesOnGraph preferences)
        {
            var preferencesForSensorsJson =
                JsonConvert.SerializeObject(preferences.PreferencesForSensors.Values.ToList());
            var preferencesForGraphJson =
                JsonConvert.SerializeObject(preferences.GraphPreference);
            string savedPreferencesForSensors = LOCKED_GRAPH_PREFERENCES_KEY + KEY_DELIMITER +
                                                preferencesForSensorsJson;
            string savedPreferencesForGraph = KEY_DELIMITER + preferencesForGraphJson;
            return savedPreferencesForSensors + savedPreferencesForGraph;
        }

        public static (bool, LockedPreferencesOnGraph) TryGetLockedPreferencesFromData(List<string> data)
        {
            // Uses the first string that starts with the key; if none does, the result is (false,
            // null) and no exception is raised.
            var graphDataIndex =
                data.FindIndex(entry => entry.StartsWith(LOCKED_GRAPH_PREFERENCES_KEY));
            if (graphDataIndex == -1)
            {
                return (false, null);
            }

            var graphData = data[graphDataIndex];
            try
            {
                // In the split, index 0 is the key, 1 the sensor list and 2 the graph preference.
                // A missing part or bad JSON lands in the catch, which logs the error and returns
                // (false, null).
                var splittedData = graphData.Split(LockedPreferencesOnGraph.KEY_DELIMITER);
                var preferencesForSensors = JsonConvert.DeserializeObject<List<SensorPreferenceOnGraph>>(splittedData[1]);
                var preferencesDictionary = new Dictionary<SensorDataForPreferences, SensorPreferenceOnGraph>();
                foreach (var preference in preferencesForSensors)
                {
                    preferencesDictionary.TryAdd(new SensorDataForPreferences(preference.SensorCode, preference.Channel),
                        preference);
                }

                var graphPreference = JsonConvert.DeserializeObject<GraphPreference>(splittedData[2]);
                return (true, new LockedPreferencesOnGraph(preferencesDictionary, graphPreference));
            }
            catch (Exception e)
            {
                Debug.Log("Не удалось десериализовать данные о предпочтениях датчика на блоке графика: " + e.Message);
                return (false, null);
            }
        }
    }
}
