/*
 * Configures a sound sensor for either oscilloscope or noise-level mode and then launches it. Open
 * fills the mode dropdown and sets both dropdowns from the sensor's current settings.
 * ApplyAndLaunch writes to the sensor only the mode, frequency and packet size that differ from
 * its current values, then closes the window and passes the choice to the launch callback. The
 * static SetParametersFromPreferencesAndLaunch applies saved preferences the same way, but its
 * callbacks do nothing, so it launches nothing.
 */
using CL.Preferences;
using GarvoTro;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using static GarvoTro.SDKParams;

namespace Assets.Scripts.CL
{
    public class SoundSensorConfigWindow : SensorConfigWindow
    {
        [SerializeField] TMP_Dropdown modes;

        const string MODE_OSCILLOSCOPE_LABEL = "newcl_label_1640";
        const string MODE_NOISE_LEVEL = "newcl_label_1641";

        /// <summary>
        /// Frequency used for noise-level (stream) mode, which has no preset. The launch receives
        /// -1 for its time window and packet size.
        /// </summary>
        const int DEFAULT_FREQ_FOR_STREAM_MODE = 10;

        /// <summary>
        /// Receives packet mode, time window and the preferences built in Launch.
        /// </summary>
        Action<bool, int, SoundSensorPreferenceOnPage> launchCallback;
        protected override PacketSensorParamsPreset[] CurrentPresets => PacketSensorParamsPreset.PresetsSound;

        /// <summary>
        /// FillModes must run before TryUpdateUIByCurrentData, because setting modes.value needs
        /// options 0 and 1 to exist.
        /// </summary>
        public void Open(SensorDataForWidget sensorData, Action<bool, int, SoundSensorPreferenceOnPage> launchCallback)
        {
            this.launchCallback = launchCallback;

            FillModes();
            InitWindow(sensorData);
            TryUpdateUIByCurrentData();
        }

        /// <summary>
        /// Casting to SDKSensor throws if the connected sensor is another ISensor type.
        /// </summary>
        void TryUpdateUIByCurrentData()
        {
            if(TryGetConnectedSensor(out var sensor))
            {
                var sdkSensor = (SDKSensor)sensor;
                TryUpdateModeDropdowns(sdkSensor);
                TryUpdateTimeWindowDropdownByCurrentData(sdkSensor);
            }
        }

        void TryUpdateModeDropdowns(SDKSensor sdkSensor)
        {
            if (sdkSensor.SdkParams.TryGetSoundSensorMode(out var isOscilloscopeMode))
                modes.value = SignalModeToDropdownIndex(isOscilloscopeMode);
        }

        /// <summary>
        /// Selects the time window of the preset whose frequency and packet size both match the
        /// sensor. If nothing matches, or the packet size cannot be read, the dropdown is left
        /// unchanged.
        /// </summary>
        void TryUpdateTimeWindowDropdownByCurrentData(SDKSensor sdkSensor)
        {
            var freq = sdkSensor.SdkParams.GetCurrentFrequency();
            if(sdkSensor.SdkParams.TryGetPacketSize(out var packetSize))
            {
                var (found, timeWindow) = FindTimeWindowByPacketSizeAndFreq(freq, packetSize);
                if(found)
                {
                    var timeWindowIndex = TimeWindowToIndex(timeWindow);
                    timeWindowDropdown.value = timeWindowIndex;
                }
            }
        }

        (bool, int) FindTimeWindowByPacketSizeAndFreq(int freq, int packetSize)
        {
            // The first preset matching both values wins. (false, -1) means no match.
            foreach(var preset in CurrentPresets)
            {
                if (preset.Freq == freq && preset.PacketSize == packetSize)
                    return (true, preset.TimeWindow);
            }

            return (false, -1);
        }

        /// <summary>
        /// Index 0 is oscilloscope and 1 is noise level, matching the option order in FillModes and
        /// the test in NeedOscilloscopeMode.
        /// </summary>
        int SignalModeToDropdownIndex(bool isOscilloscopeMode)
        {
            if (isOscilloscopeMode)
                return 0;

            return 1;
        }

        void FillModes()
        {
            var filler = new List<string>();

            filler.Add(LanguageControl.languagecontrol.GetbyIndex(MODE_OSCILLOSCOPE_LABEL));
            filler.Add(LanguageControl.languagecontrol.GetbyIndex(MODE_NOISE_LEVEL));

            modes.ClearOptions();
            modes.AddOptions(filler);
        }

        /// <summary>
        /// Does nothing when no sensor is connected. Stream mode launches with frequency 10 after
        /// any needed writes. Packet mode first needs a chosen preset and then writes only what
        /// differs from it.
        /// </summary>
        public void ApplyAndLaunch()
        {
            if (!TryGetConnectedSensor(out var sensor))
                return;

            var needOscilloscopeMode = NeedOscilloscopeMode();

            var modeAlreadySet = CheckIfModeAlreadySet(needOscilloscopeMode, sensor);

            if(!needOscilloscopeMode)
            {
                ConfigureStreamMode(modeAlreadySet, sensor, false, () =>
                {
                    Launch(false, -1, DEFAULT_FREQ_FOR_STREAM_MODE, -1);
                });
                return;
            }

            if (!TryGetChosenPreset(out var presetToSet))
                return;

            var freqIsAlreadySet = CheckIfFrequencyAlreadySet(presetToSet, sensor);
            var packetSizeIsAlreadySet = CheckIfPacketSizeAlreadySet(presetToSet, sensor);

            ConfigurePacketMode(modeAlreadySet, freqIsAlreadySet, packetSizeIsAlreadySet, presetToSet.Freq, presetToSet.PacketSize, sensor, true, () =>
            {
                Launch(true, presetToSet.TimeWindow, presetToSet.Freq, presetToSet.PacketSize);
            });
        }

        /// <summary>
        /// Preferences hold frequency and packet size as strings, as Launch saves them. If either
        /// fails int.TryParse, the method returns before writing anything.
        /// </summary>
        public static void SetParametersFromPreferencesAndLaunch(SDKSensor sensor, SoundSensorPreferenceOnPage preference)
        {
            var modeAlreadySet = CheckIfModeAlreadySet(preference.IsOscilloscopeMode, sensor);

            if (!preference.IsOscilloscopeMode)
            {
                // IsOscilloscopeMode is false on this branch, so noise-level mode is requested.
                ConfigureStreamMode(modeAlreadySet, sensor, preference.IsOscilloscopeMode, () =>
                {

                });
                return;
            }

            if (!int.TryParse(preference.FreqParam, out var freq))
                return;

            var freqIsAlreadySet = CheckIfFrequencyAlreadySet(freq, sensor);

            if (!int.TryParse(preference.PacketSizeParam, out var packetSize))
                return;

            var packetSizeIsAlreadySet = CheckIfPacketSizeAlreadySet(packetSize, sensor);

            ConfigurePacketMode(modeAlreadySet, freqIsAlreadySet, packetSizeIsAlreadySet, freq, packetSize, sensor, true, () =>
            {

            });
        }

        bool NeedOscilloscopeMode() => modes.value == 0;

        /// <summary>
        /// The frequency is always compared with 10. If both mode and frequency already match, the
        /// callback runs at once without a write.
        /// </summary>
        static void ConfigureStreamMode(bool modeAlreadySet, ISensor sensor, bool isNeedOscilloscopeMode, Action modeAlreadySetAction)
        {
            var freqIsAlreadySet = CheckIfFrequencyAlreadySet(DEFAULT_FREQ_FOR_STREAM_MODE, sensor);
            if(modeAlreadySet && freqIsAlreadySet)
            {
                Debug.Log("Parameters are already fine");
                modeAlreadySetAction();
                return;
            }

            // Skips the mode or the frequency when it already matches the sensor.
            var modeParam = TryGetParamForSoundMode(modeAlreadySet, isNeedOscilloscopeMode);
            var freqParam = TryGetParamForFreq(freqIsAlreadySet, DEFAULT_FREQ_FOR_STREAM_MODE);

            SetStreamParametersAndLaunch((SDKSensor)sensor, modeParam, freqParam, modeAlreadySetAction);
        }

        /// <summary>
        /// Runs the callback directly when all three values already match. Otherwise each matching
        /// value becomes a null parameter and is left out of the write.
        /// </summary>
        static void ConfigurePacketMode(bool modeAlreadySet, bool freqIsAlreadySet, bool packetSizeIsAlreadySet, int freq, int packetSize, ISensor sensor, bool isNeedOscilloscopeMode, Action afterParamsSet)
        {
            if(modeAlreadySet && freqIsAlreadySet && packetSizeIsAlreadySet)
            {
                Debug.Log("Parameters are already fine");
                afterParamsSet();
                return;
            }

            var modeParam = TryGetParamForSoundMode(modeAlreadySet, isNeedOscilloscopeMode);
            var freqParam = TryGetParamForFreq(freqIsAlreadySet, freq);
            var packetSizeParam = TryGetParamForPacketSize(packetSizeIsAlreadySet, packetSize);
            SetPacketParametersAndLaunch((SDKSensor)sensor, modeParam, freqParam, packetSizeParam, afterParamsSet);
        }

        /// <summary>
        /// False when the sensor does not report its mode, so the mode is then written.
        /// </summary>
        static bool CheckIfModeAlreadySet(bool needOscilloscopeMode, ISensor sensor)
        {
            return sensor.TryGetSoundSensorMode(out var isOscilloscopeMode) &&
                   needOscilloscopeMode == isOscilloscopeMode;
        }

        /// <summary>
        /// Writes parameter "NoiseLevel" with value 0 for oscilloscope and 1 for noise level, the
        /// same numbering as the dropdown.
        /// </summary>
        static WritableParameter TryGetParamForSoundMode(bool alreadySet, bool isNeedOscilloscopeMode)
        {
            if (alreadySet)
                return null;

            var valueParam = isNeedOscilloscopeMode ? 0 : 1;
            return new WritableParameter("NoiseLevel", $"{valueParam}");
        }

        static void SetPacketParametersAndLaunch(SDKSensor sensor, WritableParameter mode, WritableParameter freq, WritableParameter packetSize, Action afterParamsSet)
        {
            var outParams = new List<InfoParameter>();

            TryAddParameterToList(outParams, mode);
            TryAddParameterToList(outParams, freq);
            TryAddParameterToList(outParams, packetSize);

            // Passes null rather than an empty list when nothing needs writing. The callback is
            // handed to SetParams, so launching waits on the sensor.
            sensor.SetParams(outParams.Count > 0 ? outParams : null, null, null, afterParamsSet);
        }

        static void SetStreamParametersAndLaunch(SDKSensor sensor, WritableParameter mode, WritableParameter freq, Action afterParametersSet)
        {
            var outParams = new List<InfoParameter>();

            TryAddParameterToList(outParams, mode);
            TryAddParameterToList(outParams, freq);

            sensor.SetParams(outParams.Count > 0 ? outParams : null, null, null, afterParametersSet);
        }

        /// <summary>
        /// Closes first, then saves frequency and packet size as strings. Stream mode therefore
        /// stores packet size "-1".
        /// </summary>
        void Launch(bool packetMode, int timeWindow, int freq, int packetSize)
        {
            Close();

            var prefs = new SoundSensorPreferenceOnPage(sensorData.Item2.ID, packetMode, freq.ToString(), packetSize.ToString());

            launchCallback(packetMode, timeWindow, prefs);
        }
    }
}
