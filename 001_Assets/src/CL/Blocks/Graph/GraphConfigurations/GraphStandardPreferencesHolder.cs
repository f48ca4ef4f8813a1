/*
 * Singleton component that loads per-sensor graph drawing preferences once, in Awake, and serves
 * copies of them by sensor code. It reads a JSON array from a Data folder under
 * Application.dataPath and converts each element to SensorPreferenceOnGraph, skipping elements
 * that fail. The valid ones go into a dictionary keyed by SensorCode. A lookup returns a newly
 * built object, so changing it leaves the stored entry alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using Newtonsoft.Json.Linq;

namespace CL.Blocks.Graph.GraphConfigurations
{
    public class GraphStandardPreferencesHolder : MonoBehaviour
    {
        public static GraphStandardPreferencesHolder Instance { get; private set; }

        private Dictionary<string, SensorPreferenceOnGraph> preferences = new();

        private const string SENSOR_PREFERENCES_JSON_LABEL = "sensorPreferences.json";

        private void Awake()
        {
            // Parsing runs only when TrySetInstance returns true; otherwise the dictionary stays
            // empty.
            if (SingletonHelper.TrySetInstance(Instance, this, (newInstance) => Instance = newInstance))
                ParseAndInitPreferences();
        }

        private void ParseAndInitPreferences()
        { 
            List<SensorPreferenceOnGraph> parsedPreferences = ParsePreferencesJSON();
            CreatePreferencesDict(parsedPreferences);
        }

        private List<SensorPreferenceOnGraph> ParsePreferencesJSON()
        {
            // The path is joined with backslashes. A missing file makes ReadAllText throw, and
            // JSON that is not an array makes JArray.Parse throw; neither is caught here.
            string readedJSON = File.ReadAllText(Application.dataPath + "\\Data\\" + SENSOR_PREFERENCES_JSON_LABEL);
            var jArr = JArray.Parse(readedJSON);
            var builtPreferences = new List<SensorPreferenceOnGraph>();
            foreach (var jToken in jArr)
            {
                try
                {
                    // The try covers one element, so a malformed entry is logged and skipped while
                    // the rest still load.
                    var builtPreference = jToken.ToObject<SensorPreferenceOnGraph>();
                    builtPreferences.Add(builtPreference);
                }
                catch (Exception ex)
                {
                    Debug.Log($"Ошибка при десериализации одного конкретного предпочтения для графике: {ex.Message}");
                    continue;
                }
            }

            return builtPreferences;
        }

        private void CreatePreferencesDict(List<SensorPreferenceOnGraph> parsedPreferences)
        {
            foreach (var preference in parsedPreferences)
            {
                var key = preference.SensorCode;
                // Entries with a null or empty code are dropped. TryAdd keeps the first entry for
                // a repeated code: with two entries coded "X", the second is ignored.
                if (!string.IsNullOrEmpty(key))
                    preferences.TryAdd(key, preference);
            }
        }

        /// <summary>
        /// Пытается получить предпочтения в рисовании по коду сенсоров 
        /// </summary>
        public (bool isSucceed, SensorPreferenceOnGraph preferences) TryGetPreferencesBySensorCode(string sensorId)
        {
            // A null sensorId makes TryGetValue throw ArgumentNullException.
            if (preferences.TryGetValue(sensorId, out var preference))
            {
                return (true, new SensorPreferenceOnGraph(preference));
            }

            return (false, null);
        }
    }

    /// <summary>
    /// Описывает предпочтения в том, как отрисовывать сенсоры на графике
    /// </summary>
    public class SensorPreferenceOnGraph : Preferences.SensorPreferences
    {
        /// <summary>
        /// Частота вывода отметок по оси X. Если 0, то автоматическое 
        /// </summary>
        public int FrequencyX { get; set; } = DEFAULT_MARK_COUNT;

        /// <summary>
        /// Частота вывода отметок по оси Y. Если 0, то автоматическое 
        /// </summary>
        public int FrequencyY { get; set; } = DEFAULT_MARK_COUNT;

        /// <summary>
        /// Толщина отрисовки осей
        /// </summary>
        public float WidthAxis { get; set; }

        /// <summary>
        /// Толщина пунктирных линий 
        /// </summary>
        public float WidthDashedLines { get; set; }

        /// <summary>
        /// Толщина линий отображения сенсоров 
        /// </summary>
        public float WidthRenderer { get; set; }

        /// <summary>
        /// Сколько секунд нужно проходить по оси X, прежде чем значение полностью изменится 
        /// </summary>
        public int XTimePeriod { get; set; } = DEFAULT_S_FOR_X_TIME_PERIOD;

        public bool IsNeedToPlaceAtSecondaryAxis { get; set; }

        /// <summary>
        /// Наклонный или гладкий график
        /// </summary>
        public bool IsSloped { get; set; } = true;

        /// <summary>
        /// These defaults of 10 remain whenever the JSON omits FrequencyX, FrequencyY or
        /// XTimePeriod, because deserialization starts from the parameterless constructor.
        /// </summary>
        private const int DEFAULT_MARK_COUNT = 10;
        private const int DEFAULT_S_FOR_X_TIME_PERIOD = 10;

        public SensorPreferenceOnGraph() : base() { }

        public SensorPreferenceOnGraph(string sensorCode, int channel) : base(sensorCode, channel) { }
        /// <summary>
        /// SensorCode is the only base member copied; anything else the base sets stays as base()
        /// leaves it.
        /// </summary>
        public SensorPreferenceOnGraph(SensorPreferenceOnGraph preference) : base() 
        {
            SensorCode = preference.SensorCode;
            FrequencyX = preference.FrequencyX;
            FrequencyY = preference.FrequencyY;
            WidthAxis = preference.WidthAxis;
            WidthDashedLines = preference.WidthDashedLines;
            WidthRenderer = preference.WidthRenderer;
            XTimePeriod = preference.XTimePeriod;
            IsNeedToPlaceAtSecondaryAxis = preference.IsNeedToPlaceAtSecondaryAxis;
            IsSloped = preference.IsSloped;
        }

        public enum Type
        {
            Hid = 0,
            Serial = 1,
        }
    }
}
