/*
 * Lets the user pick a time-window preset, an AC or DC signal type for each of two channels and a
 * synchronization mode for a connected oscilloscope sensor, then writes only the settings that
 * differ from the sensor's current state and passes a preference record to a launch callback. Open
 * and Switch both go through PrepareWindowToShow, which fills the dropdowns, stores the sensor
 * data and shows the window through the base class, then pre-selects entries from the sensor's
 * current values. ApplyAndLaunch compares the chosen preset and dropdowns with the sensor and then
 * launches. If everything matches it launches at once; otherwise it sends the changes with
 * SetParams and launches from the completion callback. SetParametersFromPreferencesAndLaunch runs
 * the same comparison from a stored preference but launches nothing. PacketSensorParamsPreset
 * holds the frequency, packet size and time-window table behind the time-window dropdown.
 */
using System;
using System.Collections.Generic;
using CL.Preferences;
using GarvoTro;
using static GarvoTro.SDKParams;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class OscillographConfigWindow : SensorConfigWindow
    {
        /// <summary>
        /// Option order is 0 = AC and 1 = DC, set in FillSignalTypeVariants; IsChannelChosenAC and
        /// SignalModeToDropdownIndex both depend on this order.
        /// </summary>
        [SerializeField] private TMP_Dropdown signalTypeChannelOne;
        [SerializeField] private TMP_Dropdown signalTypeChannelTwo;
        /// <summary>
        /// Option order is 0 = first channel, 1 = second channel, 2 = no sync, and must stay in
        /// step with GetChosenSyncMode and SyncModeToIndex.
        /// </summary>
        [SerializeField] private TMP_Dropdown synchronizationMode;

        /// <summary>
        /// Localization keys, turned into display text by LanguageControl when the dropdowns are
        /// filled.
        /// </summary>
        private const string AC_LABEL = "newcl_label_1596";
        private const string DC_LABEL = "newcl_label_1597";
        private const string SYNC_FIRST_CHANNEL_LABEL = "newcl_label_1647";
        private const string SYNC_SECOND_CHANNEL_LABEL = "newcl_label_1648";
        private const string NO_SYNC_LABEL = "newcl_label_1649";

        /// <summary>
        /// This window uses the general preset table, not PresetsSound.
        /// </summary>
        protected override PacketSensorParamsPreset[] CurrentPresets => PacketSensorParamsPreset.Presets;

        /// <summary>
        /// Set by Open and cleared by Switch; when it is null, GetLaunchCallback falls back to
        /// restartCallback.
        /// </summary>
        private Action<int, OscillographSensorPreferenceOnPage> launchCallback;
        private Action restartCallback;

        public void Open(SensorDataForWidget sensorData, Action<int, OscillographSensorPreferenceOnPage> launchCallback)
        {
            this.launchCallback = launchCallback;
            PrepareWindowToShow(sensorData);
        }

        /// <summary>
        /// Works as a toggle: if the window is already visible it only closes, leaving both
        /// callbacks untouched.
        /// </summary>
        public void Switch(SensorDataForWidget sensorData, Action restartCallback)
        {
            if (window.activeSelf)
            {
                Close();
                return;
            }

            this.restartCallback = restartCallback;
            // Clearing launchCallback makes GetLaunchCallback route to restartCallback, so a
            // callback left over from an earlier Open does not fire.
            launchCallback = null;
            PrepareWindowToShow(sensorData);
        }

        private void PrepareWindowToShow(SensorDataForWidget sensorData)
        {
            // Options must exist before TryUpdateUIByCurrentData assigns dropdown values.
            // InitWindow must also run first, because it stores the sensorData that
            // TryGetConnectedSensor reads.
            FillSignalTypeVariants();
            FillSynchronizationModeVariants();
            InitWindow(sensorData);
            TryUpdateUIByCurrentData();
        }

        private void TryUpdateUIByCurrentData()
        {
            // If the sensor is not found, the base class shows a message and the dropdowns keep
            // their previous selections.
            if (!TryGetConnectedSensor(out var sensor))
            {
                return;
            }

            var sdkSensor = (SDKSensor) sensor;
            TryUpdateSignalModeDropdowns(sdkSensor);
            TryUpdateTimeWindowDropdownByCurrentData(sdkSensor);
            TryUpdateSyncDropdownByCurrentData(sdkSensor);
        }

        private void TryUpdateSignalModeDropdowns(SDKSensor sdkSensor)
        {
            // Channels are numbered 0 and 1; a channel whose mode cannot be read keeps its current
            // dropdown value.
            if (sdkSensor.SdkParams.TryGetOscilloscopeSignalMode(0, out var firstChannelSignalMode))
            {
                signalTypeChannelOne.value = SignalModeToDropdownIndex(firstChannelSignalMode);
            }

            if (sdkSensor.SdkParams.TryGetOscilloscopeSignalMode(1, out var secondChannelSignalMode))
            {
                signalTypeChannelTwo.value = SignalModeToDropdownIndex(secondChannelSignalMode);
            }
        }

        private void TryUpdateTimeWindowDropdownByCurrentData(SDKSensor sdkSensor)
        {
            // A preset is selected only when both frequency and packet size match one exactly; if
            // the packet size cannot be read, the dropdown is left alone.
            var freq = sdkSensor.SdkParams.GetCurrentFrequency();
            if (!sdkSensor.SdkParams.TryGetPacketSize(out var packetSize))
            {
                return;
            }

            // Example: a sensor at frequency 200 and packet size 251 matches the sixth preset,
            // whose time window is 50. TimeWindowToIndex then returns 6, because the dropdown has
            // a blank first entry.
            var (success, timeWindow)  = FindTimeWindowByPacketSizeAndFreq(freq, packetSize);
            if (success)
            {
                var dropdownIndex = TimeWindowToIndex(timeWindow);
                timeWindowDropdown.value = dropdownIndex;
            }
        }

        /// <summary>
        /// Linear scan that returns the first matching preset, or (false, -1) if none matches.
        /// </summary>
        private (bool success, int timeWindow) FindTimeWindowByPacketSizeAndFreq(int freq, int packetSize)
        {
            foreach (var preset in CurrentPresets)
            {
                if (preset.Freq == freq && preset.PacketSize == packetSize)
                {
                    return (true, preset.TimeWindow);
                }
            }

            return (false, -1);
        }

        private void TryUpdateSyncDropdownByCurrentData(SDKSensor sdkSensor)
        {
            if (sdkSensor.SdkParams.TryGetOscilloscopeSyncMode(out var syncMode))
            {
                synchronizationMode.value = SyncModeToIndex(syncMode);
            }
        }

        /// <summary>
        /// A true signal mode is shown as AC, dropdown index 0.
        /// </summary>
        private int SignalModeToDropdownIndex(bool signalMode)
        {
            return signalMode
                // AC
                ? 0
                // DC
                : 1;
        }

        /// <summary>
        /// The same list instance fills both channel dropdowns.
        /// </summary>
        private void FillSignalTypeVariants()
        {
            var variants = new List<string>
            {
                LanguageControl.languagecontrol.GetbyIndex(AC_LABEL),
                LanguageControl.languagecontrol.GetbyIndex(DC_LABEL),
            };
            signalTypeChannelOne.ClearOptions();
            signalTypeChannelOne.AddOptions(variants);

            signalTypeChannelTwo.ClearOptions();
            signalTypeChannelTwo.AddOptions(variants);
        }

        private void FillSynchronizationModeVariants()
        {
            var variants = new List<string>
            {
                LanguageControl.languagecontrol.GetbyIndex(SYNC_FIRST_CHANNEL_LABEL),
                LanguageControl.languagecontrol.GetbyIndex(SYNC_SECOND_CHANNEL_LABEL),
                LanguageControl.languagecontrol.GetbyIndex(NO_SYNC_LABEL),
            };
            synchronizationMode.ClearOptions();
            synchronizationMode.AddOptions(variants);
        }

        /// <summary>
        /// Either guard failing shows a message from the base class and leaves the window open.
        /// </summary>
        public void ApplyAndLaunch()
        {
            if (!TryGetChosenPreset(out var preset))
            {
                return;
            }

            if (!TryGetConnectedSensor(out var sensor))
            {
                return;
            }

            // Example: if all four checks are true, no write happens and the window closes and
            // launches at once.
            var freqAlreadySet = CheckIfFrequencyAlreadySet(preset, sensor);
            var packetSizeAlreadySet = CheckIfPacketSizeAlreadySet(preset, sensor);
            var channelParamsAreSet = CheckIfChannelParamsAreAlreadySet(sensor);
            var syncModeAlreadySet = CheckIfSyncModeAlreadySet(sensor);

            if (freqAlreadySet && packetSizeAlreadySet && channelParamsAreSet && syncModeAlreadySet)
            {
                Debug.Log("Parameters are already fine");
                CloseWindowAndLaunch(preset, (SDKSensor) sensor);
                return;
            }

            // Each helper returns null for a value that is already set, so only changed
            // device-level settings are sent. Channel signal types are always sent, even when
            // channelParamsAreSet is true.
            var freqParam = TryGetParamForFreq(freqAlreadySet, preset.Freq);
            var packetSizeParam = TryGetParamForPacketSize(packetSizeAlreadySet, preset.PacketSize);
            var syncModeParam = TryGetParamForSyncMode(syncModeAlreadySet, GetChosenSyncMode());
            // Dropdown choices are captured now, so the closure uses the values as they were when
            // Apply was pressed.
            var acChannelChosen1 = IsChannelChosenAC(0);
            var acChannelChosen2 = IsChannelChosenAC(1);

            SetParametersAndLaunch((SDKSensor) sensor, freqParam, packetSizeParam, syncModeParam, acChannelChosen1, acChannelChosen2,
                afterSetParams: () =>
                {
                    // Close and Launch run only when SetParams invokes afterSetParams.
                    Close();
                    Launch(sensorData.Item2.ID, preset, (SDKSensor) sensor, GetLaunchCallback(), acChannelChosen1, acChannelChosen2);
                });
        }

        /// <summary>
        /// Static, so it runs without a window instance. Any field that fails to parse aborts
        /// silently with nothing written.
        /// </summary>
        public static void SetParametersFromPreferencesAndLaunch(SDKSensor sensor, OscillographSensorPreferenceOnPage preference)
        {
            if (!int.TryParse(preference.FreqParam, out var freq))
            {
                return;
            }

            var freqAlreadySet = CheckIfFrequencyAlreadySet(freq, sensor);

            if (!int.TryParse(preference.PacketSizeParam, out var packetSize))
            {
                return;
            }
            var packetSizeAlreadySet = CheckIfPacketSizeAlreadySet(packetSize, sensor);

            var channelParamsAreSet = CheckIfChannelParamsAreAlreadySet(preference.SignalTypeChannelOne, preference.SignalTypeChannelTwo, sensor);

            // Expects the string that Launch stores via syncMode.ToString().
            if (!Enum.TryParse<OscilloscopeSyncMode>(preference.SyncModeParam, out var syncMode))
            {
                return;
            }
            var syncModeAlreadySet = CheckIfSyncModeAlreadySet(syncMode, sensor);;
            
            // Unlike ApplyAndLaunch, neither branch launches or calls back.
            if (freqAlreadySet && packetSizeAlreadySet && channelParamsAreSet && syncModeAlreadySet)
            {
                Debug.Log("Parameters are already fine");
                return;
            }

            var freqParam = TryGetParamForFreq(freqAlreadySet, freq);
            var packetSizeParam = TryGetParamForPacketSize(packetSizeAlreadySet, packetSize);
            var syncModeParam = TryGetParamForSyncMode(syncModeAlreadySet, syncMode);
            var acChannelChosen1 = preference.SignalTypeChannelOne;
            var acChannelChosen2 = preference.SignalTypeChannelTwo;
            SetParametersAndLaunch(sensor, freqParam, packetSizeParam, syncModeParam, acChannelChosen1, acChannelChosen2,
                afterSetParams: () =>
                {
                });
        }
        
        /// <summary>
        /// Overload that reads the wanted channel types from the dropdowns.
        /// </summary>
        private bool CheckIfChannelParamsAreAlreadySet(ISensor sensor)
        {
            var firstChannelType = IsChannelChosenAC(0);
            var secondChannelType = IsChannelChosenAC(1);
            return CheckIfChannelParamsAreAlreadySet(firstChannelType, secondChannelType, sensor);
        }

        /// <summary>
        /// Returns false when either channel's mode cannot be read, which makes the caller rewrite
        /// the channels.
        /// </summary>
        private static bool CheckIfChannelParamsAreAlreadySet(bool firstChannelType, bool secondChannelType, ISensor sensor)
        {
            if (!sensor.TryGetOscilloscopeSignalMode(0, out var firstSensorCurrentValue))
            {
                return false;
            }

            if (!sensor.TryGetOscilloscopeSignalMode(1, out var secondSensorCurrentValue))
            {
                return false;
            }

            return firstChannelType == firstSensorCurrentValue && secondChannelType == secondSensorCurrentValue;
        }
        
        private bool CheckIfSyncModeAlreadySet(ISensor sensor)
        {
            return CheckIfSyncModeAlreadySet(GetChosenSyncMode(), sensor);
        }
        
        /// <summary>
        /// A sync mode that cannot be read counts as not set, so it will be written.
        /// </summary>
        private static bool CheckIfSyncModeAlreadySet(OscilloscopeSyncMode chosenMode, ISensor sensor)
        {
            if (!sensor.TryGetOscilloscopeSyncMode(out var currentSensorValue))
            {
                return false;
            }

            return chosenMode == currentSensorValue;
        }

        /// <summary>
        /// Returns null when no write is needed; otherwise the sync mode is sent as the
        /// "StartChannel" parameter, converted by OscilloscopeSyncModeToString.
        /// </summary>
        protected static WritableParameter TryGetParamForSyncMode(bool alreadySet, OscilloscopeSyncMode target)
        {
            if (alreadySet)
            {
                return null;
            }
            
            return new WritableParameter("StartChannel", OscilloscopeSyncModeToString(target));;
        }

        /// <summary>
        /// Throws for any dropdown value outside 0–2.
        /// </summary>
        private OscilloscopeSyncMode GetChosenSyncMode()
        {
            return synchronizationMode.value switch
            {
                0 => OscilloscopeSyncMode.FirstChannel,
                1 => OscilloscopeSyncMode.SecondChannel,
                2 => OscilloscopeSyncMode.None,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        private int SyncModeToIndex(OscilloscopeSyncMode syncMode)
        {
            return syncMode switch
            {
                OscilloscopeSyncMode.FirstChannel => 0,
                OscilloscopeSyncMode.SecondChannel => 1,
                OscilloscopeSyncMode.None => 2,
                _ => throw new ArgumentOutOfRangeException(nameof(syncMode), syncMode, null)
            };
        }

        /// <summary>
        /// Frequency, packet size and sync mode go into one device-level list, passed as null when
        /// it is empty. Channel signal types always go as per-channel infos.
        /// </summary>
        private static void SetParametersAndLaunch(
            SDKSensor sensor,
            WritableParameter freq,
            WritableParameter packetSize,
            WritableParameter syncMode,
            bool acChannel1,
            bool acChannel2,
            Action afterSetParams)
        {
            var paramsToSet = new List<InfoParameter>();
            TryAddParameterToList(paramsToSet, freq);
            TryAddParameterToList(paramsToSet, packetSize);
            TryAddParameterToList(paramsToSet, syncMode);
            
            var (firstChannelType, secondChannelType) = GetSignalTypeParam(acChannel1, acChannel2);
            var physicalChannels = CreatePhysicalChannelInfos(firstChannelType, secondChannelType);

            sensor.SetParams(paramsToSet.Count > 0 ? paramsToSet : null, physicalChannels, null, afterSetParams);
        }

        /// <summary>
        /// Builds channel 0 and channel 1 entries, each carrying only its signal-type parameter.
        /// </summary>
        private static List<ChannelInfo> CreatePhysicalChannelInfos(WritableParameter ch1, WritableParameter ch2)
        {
            var firstChannelParameters = new List<InfoParameter> {ch1};
            var secondChannelParameters = new List<InfoParameter> {ch2};

            var channel1 = new ChannelInfo(0, firstChannelParameters);
            var channel2 = new ChannelInfo(1, secondChannelParameters);
            
            return new List<ChannelInfo>{channel1, channel2};
        }

        /// <summary>
        /// Dropdowns are read after Close; Close only deactivates the window object, so their
        /// values are still there.
        /// </summary>
        private void CloseWindowAndLaunch(PacketSensorParamsPreset preset, SDKSensor sensor)
        {
            Close();
            var acChannelChosen1 = IsChannelChosenAC(0);
            var acChannelChosen2 = IsChannelChosenAC(1);
            Launch(sensorData.Item2.ID, preset, sensor, GetLaunchCallback(), acChannelChosen1, acChannelChosen2);
        }

        /// <summary>
        /// If neither callback is set, the returned delegate does nothing.
        /// </summary>
        private Action<int, OscillographSensorPreferenceOnPage> GetLaunchCallback()
        {
            return launchCallback ?? ((_, __) => restartCallback?.Invoke());
        }

        private static void Launch(
            string SensorID,
            PacketSensorParamsPreset preset,
            SDKSensor sensor,
            Action<int, OscillographSensorPreferenceOnPage> launchCallback,
            bool acChannelChosen1,
            bool acChannelChosen2)
        {
            // Sync mode is read from the sensor, not from the dropdown. The return value is
            // ignored, so on a failed read the enum's default value is stored.
            sensor.TryGetOscilloscopeSyncMode(out var syncMode);
            // Frequency and packet size are stored as strings, which
            // SetParametersFromPreferencesAndLaunch parses back with int.TryParse.
            var preference = new OscillographSensorPreferenceOnPage(SensorID, acChannelChosen1, acChannelChosen2,
                preset.Freq.ToString(), preset.PacketSize.ToString(), syncMode.ToString());
            launchCallback(preset.TimeWindow, preference);
        }

        private static (WritableParameter, WritableParameter) GetSignalTypeParam(bool acChannel1, bool acChannel2)
        {
            // "A" means AC and "D" means DC; both channels share the parameter name and are told
            // apart by the ChannelInfo number.
            var firstChannelType = new WritableParameter("ChannelSignalType", acChannel1 ? "A" : "D");
            var secondChannelType = new WritableParameter("ChannelSignalType", acChannel2 ? "A" : "D");
            return (firstChannelType, secondChannelType);
        }

        /// <summary>
        /// Only channels 0 and 1 are valid; any other value throws.
        /// </summary>
        private bool IsChannelChosenAC(int channel)
        {
            // "AC index"
            if (channel == 0)
            {
                return signalTypeChannelOne.value == 0;
            }

            // "AC index"
            if (channel == 1)
            {
                return signalTypeChannelTwo.value == 0;
            }

            throw new Exception($"unknown channel {channel}");
        }
    }

    /// <summary>
    /// One preset row: sensor frequency, packet size and the time window shown in the dropdown with
    /// the milliseconds label. The properties have private setters, so only the constructor sets
    /// them.
    /// </summary>
    public struct PacketSensorParamsPreset
    {
        /// <summary>
        /// Array order is dropdown order, shifted by one for the blank entry. Each time window here
        /// is unique, so TimeWindowToIndex maps a time window back to exactly one row.
        /// </summary>
        public static readonly PacketSensorParamsPreset[] Presets = new[]
        {
            new PacketSensorParamsPreset(10, 101, 1), // low speed
            new PacketSensorParamsPreset(10, 201, 2),
            new PacketSensorParamsPreset(10, 501, 5),
            new PacketSensorParamsPreset(50, 201, 10),

            new PacketSensorParamsPreset(100, 201, 20), // mid speed
            new PacketSensorParamsPreset(200, 251, 50),
            new PacketSensorParamsPreset(500, 201, 100),
            new PacketSensorParamsPreset(1000, 201, 200),

            new PacketSensorParamsPreset(2000, 251, 500), // high speed
            new PacketSensorParamsPreset(5000, 201, 1000),
            new PacketSensorParamsPreset(10000, 201, 2000),
            new PacketSensorParamsPreset(20000, 251, 5000),
        };

        /// <summary>
        /// The same twelve rows as Presets plus one extra row (100, 1322, 132); this window does
        /// not use it.
        /// </summary>
        public static readonly PacketSensorParamsPreset[] PresetsSound = new[]
        {
            new PacketSensorParamsPreset(10, 101, 1), // low speed
            new PacketSensorParamsPreset(10, 201, 2),
            new PacketSensorParamsPreset(10, 501, 5),
            new PacketSensorParamsPreset(50, 201, 10),

            new PacketSensorParamsPreset(100, 201, 20), // mid speed
            new PacketSensorParamsPreset(200, 251, 50),
            new PacketSensorParamsPreset(500, 201, 100),
            new PacketSensorParamsPreset(1000, 201, 200),

            new PacketSensorParamsPreset(2000, 251, 500), // high speed
            new PacketSensorParamsPreset(5000, 201, 1000),
            new PacketSensorParamsPreset(10000, 201, 2000),
            new PacketSensorParamsPreset(20000, 251, 5000),
            new PacketSensorParamsPreset(100, 1322, 132),
        };

        public int Freq { get; private set; }
        public int PacketSize { get; private set; }
        public int TimeWindow { get; private set; }

        public PacketSensorParamsPreset(int freq, int packetSize, int timeWindow)
        {
            Freq = freq;
            PacketSize = packetSize;
            TimeWindow = timeWindow;
        }
    }
}
