/*
 * Keeps a list of locked sensors, each with a code, a label and channel numbers, and converts it
 * to and from one colon-separated data entry. TryLockSensors fills the list from the
 * ISensorLockable given to the constructor, while TryUnlockSensors and UnsetLockedSensors empty
 * it. GetLockedSensorCodeForData writes the entry and the static TryGetLockedSensorsCodeFromData
 * reads it back. The parsed result is then handed to SetLockedSensors. Locking and unlocking also
 * record a user event and show a short green message.
 */
using Assets.Scripts.CL.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace Assets.Scripts.CL
{
    public class SensorLocker
    {
        private ISensorLockable lockable;

        /// <summary>
        /// Prefix that marks the saved entry. Reading uses the first data string that starts with
        /// it.
        /// </summary>
        private const string LOCKED_SENSOR_KEY = "LOCKED_SENSOR_KEY";
        /// <summary>
        /// Written instead of an empty or null label and read back as an empty label, so the label
        /// field is never blank between delimiters.
        /// </summary>
        private const string NO_LABEL = "NO_LABEL";
        private const string KEY_DELIMITER = ":";

        /// <summary>
        /// Field offsets within one new-format record, counted from its code: code, label, channel
        /// count, then that many channel numbers.
        /// </summary>
        private const int CODE_INDEX_POSITION = 0;
        private const int LABEL_INDEX_POSITION = 1;
        private const int CHANNELS_COUNT_INDEX_POSITION = 2;
        private const int CHANNELS_START_INDEX_POSITION = 3;

        public List<LockedSensor> LockedSensors { get; private set; } = new List<LockedSensor>();

        #region Languages
        private const string NO_SENSOR_TO_LOCK_LABEL = "newcl_label_1535";
        private const string SENSOR_ALREADY_LOCKED_LABEL = "newcl_label_1536";
        private const string SENSOR_SUCCESSFULLY_LOCKED_LABEL = "newcl_label_1537";
        private const string NO_LOCKED_SENSOR_LABEL = "newcl_label_1538";
        private const string SENSOR_UNLOCKED_LABEL = "newcl_label_1539";
        #endregion

        private const string EVENT_LOCATION = "SensorLocker";

        public SensorLocker(ISensorLockable lockable)
        {
            this.lockable = lockable;
        }

        public LockedSensor GetLockedSensorByCode(string code)
        {
            return LockedSensors.Find((sensor) => sensor.Code == code);
        }

        public (bool, LockedSensor) ContainsSensor(string code)
        {
            var lockedSensorIndex = LockedSensors.FindIndex((sensor) => sensor.Code == code);

            if (lockedSensorIndex > -1)
                return (true, LockedSensors[lockedSensorIndex]);

            return (false, null);
        }

        public bool IsLocked()
        {
            return LockedSensors.Count > 0;
        }

        /// <summary>
        /// Builds "LOCKED_SENSOR_KEY:code:label:count:ch1:ch2..." with one record per locked
        /// sensor, e.g. "LOCKED_SENSOR_KEY:A:NO_LABEL:2:0:3". A ":" in a label is written as "_";
        /// a code that contains ":" would shift every later field.
        /// </summary>
        public (bool, string) GetLockedSensorCodeForData()
        {
            if (IsLocked())
            {
                var result = LOCKED_SENSOR_KEY;

                foreach(var sensor in LockedSensors)
                {
                    var channelsString = sensor.Channels.Count.ToString();
                    foreach (var ch in sensor.Channels)
                        channelsString += $"{KEY_DELIMITER}{ch}";
                    var label = string.IsNullOrEmpty(sensor.Label) ? NO_LABEL : sensor.Label.Replace(KEY_DELIMITER, "_");
                    result += $"{KEY_DELIMITER}{sensor.Code}{KEY_DELIMITER}{label}{KEY_DELIMITER}{channelsString}";
                }

                return (true, result);
            }

            return (false, string.Empty);
        }

        /// <summary>
        /// Returns (false, null) when no entry starts with the key. Example:
        /// "LOCKED_SENSOR_KEY:A:NO_LABEL:2:0:3:B:x:1:5" gives sensor A with label "" and channels 0
        /// and 3, then sensor B with label x and channel 5.
        /// </summary>
        public static (bool, List<LockedSensor>) TryGetLockedSensorsCodeFromData(List<string> data)
        {
            var lockedSensors = new List<LockedSensor>();
            var lockedSensorIndex = data.FindIndex((entry) => entry.StartsWith(LOCKED_SENSOR_KEY));
            if (lockedSensorIndex == -1)
                return (false, null);

            var split = GetSplitDataWithoutKey(data[lockedSensorIndex]);
            if (IsOldFormat(split))
            {
                lockedSensors.Add(ParseOldFormat(split));
                return (true, lockedSensors);
            }

            ParseNewFormat(split, lockedSensors);
            return (true, lockedSensors);
        }

        /// <summary>
        /// Drops the key field, so index 0 of the result is the first sensor's code.
        /// </summary>
        private static string[] GetSplitDataWithoutKey(string data)
        {
            return data.Split(KEY_DELIMITER).Skip(1).ToArray(); 
        }

        /// <summary>
        /// A new-format record always has code, label and count, so fewer than three fields means
        /// the older code:label form, such as ["A", "NO_LABEL"]. A single sensor saved with zero
        /// channels still has three fields and is read as new format.
        /// </summary>
        private static bool IsOldFormat(string[] split)
        {
            return split.Length < 3;
        }

        /// <summary>
        /// The older form holds one sensor and no channel list, so channel 0 is assumed.
        /// </summary>
        private static LockedSensor ParseOldFormat(string[] split)
        {
            var code = split[0];
            var label = split[1] == NO_LABEL ? "" : split[1];
            return new LockedSensor(code, label, new List<int>() { 0 });
        }

        /// <summary>
        /// Reads records back to back. After each record, i skips the three fixed fields plus the
        /// channel count. In the example above, i goes 0, 5, 9, and 9 ends the loop. If a count or
        /// channel is not numeric, int.Parse throws.
        /// </summary>
        private static void ParseNewFormat(string[] split, List<LockedSensor> lockedSensors)
        {
            for (int i = 0; i < split.Length;)
            {
                var code = split[i + CODE_INDEX_POSITION];
                var label = split[i + LABEL_INDEX_POSITION] == NO_LABEL ? "" : split[i + LABEL_INDEX_POSITION];
                var channelsCount = int.Parse(split[i + CHANNELS_COUNT_INDEX_POSITION]);
                var channels = ReadChannels(split, i, channelsCount);
                i += CHANNELS_START_INDEX_POSITION + channelsCount;
                lockedSensors.Add(new LockedSensor(code, label, channels));
            }
        }

        private static List<int> ReadChannels(string[] split, int startIndex, int count)
        {
            var channels = new List<int>(count);

            for(int i = 0; i < count; i++)
            {
                channels.Add(int.Parse(split[startIndex + CHANNELS_START_INDEX_POSITION + i]));
            }

            return channels;
        }

      
        public void TryLockSensors()
        {
            // Each value is the list of active channel numbers that becomes the lock's channels.
            var sensorsForLock = lockable.GetAllAttachedLiveSensorsWithActiveChannels();
            foreach (var sensorToLockData in sensorsForLock.Keys)
            {
                if (!sensorToLockData.SensorData.PacketMode)
                    TryAddLockedSensor(sensorToLockData.SensorData.Code, sensorToLockData.Metadata.SensorLabel, sensorsForLock[sensorToLockData]);
            }

            // The event and the success message are sent even when no sensor was added or changed.
            SendEvent(UserEventType.EventType.LockSensor, "Locked sensors");
            var sensorSuccessfullyLockedMessage = LanguageControl.languagecontrol.GetbyIndex(SENSOR_SUCCESSFULLY_LOCKED_LABEL);
            LoadingProgress.instance.GreenProgramMessageShow(sensorSuccessfullyLockedMessage, 1.5f);
            Debug.Log("Sensors locked");
        }

        public void TryUnlockSensors()
        {
            SendEvent(UserEventType.EventType.UnlockSensor, "Unlocked sensors");
            UnsetLockedSensors();
            LoadingProgress.instance.GreenProgramMessageShow(SENSOR_UNLOCKED_LABEL, 1.5f, true);
            Debug.Log("Sensor unlocked");
        }

        /// <summary>
        /// Appends without checking codes already present. Restoring over a non-empty list keeps
        /// both sets.
        /// </summary>
        public void SetLockedSensors(List<LockedSensor> lockedSensors)
        {
            LockedSensors.AddRange(lockedSensors);
        }

        /// <summary>
        /// Returns true only for a new code. For a known code, the stored channels are replaced
        /// when the sets differ, and the stored label stays unchanged.
        /// </summary>
        private bool TryAddLockedSensor(string code, string label, List<int> channels)
        {
            var newSensor = new LockedSensor(code, label, channels);
            var containsCertainSensor = ContainsSensor(code);

            if (!containsCertainSensor.Item1)
            {
                LockedSensors.Add(newSensor);
                return true;
            }
            else
            {
                if (!CompareChannels(newSensor.Channels, containsCertainSensor.Item2.Channels))
                    containsCertainSensor.Item2.UpdateChannels(newSensor.Channels);
            }

            return false;
        }

        /// <summary>
        /// Counts must match and every current channel must appear in the other list. Order is
        /// ignored, so {0, 3} equals {3, 0}.
        /// </summary>
        private bool CompareChannels(List<int> currentChannels, List<int> newChannels)
        {
            if (currentChannels.Count != newChannels.Count)
                return false;

            var result = true;
            foreach (var ch in currentChannels)
            {
                if (!newChannels.Contains(ch))
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Clear empties the list object that earlier readers of LockedSensors may still hold. The
        /// new instance keeps them apart from later additions.
        /// </summary>
        public void UnsetLockedSensors()
        {
            LockedSensors.Clear();
            LockedSensors = new List<LockedSensor>();
        }

        public void OnBlockChosen()
        {

        }

        public void OnBlockUnchosen()
        {

        }

        void SendEvent(UserEventType.EventType eventType, string details)
        {
            EventProcessor.Instance.AddEvent(eventType, EVENT_LOCATION, new EventDetails(details));
        }
    }
    /// <summary>
    /// Code and Label are fixed at construction. Channels stores the list passed in, not a copy,
    /// and UpdateChannels replaces that reference.
    /// </summary>
    public class LockedSensor
    {
        public string Code { get; }
        public string Label { get; }
        public List<int> Channels { get; private set; }

        public LockedSensor(string code, string label, List<int> channels)
        {
            Code = code;
            Label = label;
            this.Channels = channels;
        }

        public void UpdateChannels(List<int> channels)
        {
            this.Channels = channels;
        }
    }
}
