/*
 * Abstract base for sensor configuration windows. It owns the window object, a time-window
 * dropdown built from the subclass's CurrentPresets with a blank first entry, and a text panel
 * describing the chosen preset. Subclasses call InitWindow first, which stores the sensor data
 * that TryGetConnectedSensor later uses for the lookup, then ShowTimeWindowVariants and
 * ShowWindow. The remaining helpers read the chosen preset, compare frequency and packet size with
 * the sensor, and build writable parameters. A null parameter means "already set", and
 * TryAddParameterToList skips it.
 */
using System.Collections.Generic;
using static GarvoTro.SDKParams;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public abstract class SensorConfigWindow : MonoBehaviour
    {
        [SerializeField] protected GameObject window;
        [SerializeField] protected TMP_Dropdown timeWindowDropdown;
        [SerializeField] private TMP_Text chosenParametersInfo;
        [SerializeField] private Button applyAndLaunchButton;

        /// <summary>
        /// Item1 becomes true once InitWindow stores data; Item2 supplies the sensor ID used by
        /// TryGetConnectedSensor.
        /// </summary>
        protected (bool, SensorDataForWidget) sensorData;
        
        private const string FREQ_LABEL = "newcl_label_1590";
        private const string PACKET_SIZE_LABEL = "newcl_label_1589";
        private const string TIME_WINDOW_LABEL = "newcl_label_1585";
        
        private const string MS_LABEL = "newcl_label_1591";
        private const string MCS_LABEL = "newcl_label_1592";
        
        private const string CHOOSE_PARAMETERS_LABEL = "newcl_label_1586";

        private const string SENSOR_NOT_CONNECTED_LABEL = "help_label_30";

        protected abstract PacketSensorParamsPreset[] CurrentPresets { get; }
        
        private void ShowWindow()
        {
            window.SetActive(true);
        }

        public void Close()
        {
            window.SetActive(false);
        }

        protected void InitWindow(SensorDataForWidget sensorData)
        {
            SetSensorData(sensorData);
            ShowTimeWindowVariants();
            ShowWindow();
        }

        private void SetSensorData(SensorDataForWidget sensorData)
        {
            this.sensorData = (true, sensorData);
        }

        private void ShowTimeWindowVariants()
        {
            // Rebuilds only when the option count differs from the preset count plus one. Example:
            // 12 presets need 13 options; if 13 already exist, they and the current selection are
            // kept.
            if (timeWindowDropdown.options.Count != CurrentPresets.Length + 1)
            {
                timeWindowDropdown.ClearOptions();
                var variants = new List<string>();
                // The blank entry at index 0 means "nothing chosen", which shifts every preset to
                // index + 1.
                variants.Add("");

                string msLabel = LanguageControl.languagecontrol.GetbyIndex(MS_LABEL);

                for (var i = 0; i < CurrentPresets.Length; i++)
                {
                    variants.Add(CurrentPresets[i].TimeWindow + " " + msLabel);
                }

                timeWindowDropdown.AddOptions(variants);
            }
        }

        /// <summary>
        /// Returns the shifted index of the first preset with this time window, or 0 (the blank
        /// entry) when none matches.
        /// </summary>
        protected int TimeWindowToIndex(int timeWindow)
        {
            for (var i = 0; i < CurrentPresets.Length; i++)
            {
                if (CurrentPresets[i].TimeWindow == timeWindow)
                {
                    return i + 1;
                }
            }

            return 0;
        }

        public void OnTimeWindowChosen(int index)
        {
            // The blank entry shows the "choose parameters" prompt instead of preset details.
            if (index == 0)
            {
                ShowEmptyInfo();
                return;
            }

            ShowInfoByPreset(CurrentPresets[index - 1]);
        }

        private void ShowEmptyInfo()
        {
            chosenParametersInfo.text =  LanguageControl.languagecontrol.GetbyIndex(CHOOSE_PARAMETERS_LABEL);
        }

        private void ShowInfoByPreset(PacketSensorParamsPreset preset)
        {
            chosenParametersInfo.text = $"{LanguageControl.languagecontrol.GetbyIndex(FREQ_LABEL)}: {preset.Freq} {LanguageControl.languagecontrol.GetbyIndex(MCS_LABEL)}\n" +
                                        $"{LanguageControl.languagecontrol.GetbyIndex(PACKET_SIZE_LABEL)}: {preset.PacketSize}\n" +
                                        $"{LanguageControl.languagecontrol.GetbyIndex(TIME_WINDOW_LABEL)}: {preset.TimeWindow} {LanguageControl.languagecontrol.GetbyIndex(MS_LABEL)}";
        }

        /// <summary>
        /// Index 0 shows the prompt as a red message for 1.5 seconds and returns false with a
        /// default preset.
        /// </summary>
        protected bool TryGetChosenPreset(out PacketSensorParamsPreset preset)
        {
            var chosenEntryIndex = timeWindowDropdown.value;
            if (chosenEntryIndex == 0)
            {
                LoadingProgress.instance.RedProgramMessageShow(CHOOSE_PARAMETERS_LABEL, null, 1.5f, true);
                Debug.LogError("Choose options first");
                preset = default;
                return false;
            }

            preset = CurrentPresets[chosenEntryIndex - 1];
            return true;
        }

        /// <summary>
        /// Looks the sensor up by the ID stored in sensorData; a miss shows a "not connected"
        /// message for 1.5 seconds.
        /// </summary>
        protected bool TryGetConnectedSensor(out ISensor sensor)
        {
            if (!SensorsController.Instance.TryGetSensor(sensorData.Item2.ID, out sensor))
            {
                LoadingProgress.instance.RedProgramMessageShow(SENSOR_NOT_CONNECTED_LABEL, null, 1.5f, true);
                Debug.LogError("Sensor not found");
                return false;
            }

            return true;
        }

        protected bool CheckIfFrequencyAlreadySet(PacketSensorParamsPreset preset, ISensor sensor)
        {
            return CheckIfFrequencyAlreadySet(preset.Freq, sensor);
        }
        
        /// <summary>
        /// Public and static so the static preference path in OscillographConfigWindow can use it.
        /// </summary>
        public static bool CheckIfFrequencyAlreadySet(int freq, ISensor sensor)
        {
            return sensor.GetFrequency() == freq;
        }

        protected bool CheckIfPacketSizeAlreadySet(PacketSensorParamsPreset preset, ISensor sensor)
        {
            return CheckIfPacketSizeAlreadySet(preset.PacketSize, sensor);
        }
        
        /// <summary>
        /// Also returns false when the sensor's packet size cannot be read, so it will be written.
        /// </summary>
        public static bool CheckIfPacketSizeAlreadySet(int packetSize, ISensor sensor)
        {
             return sensor.TryGetPacketSize(out var sensorCurrentPacketSize) && sensorCurrentPacketSize == packetSize;
        }

        /// <summary>
        /// Returns null when the value is already set, and TryAddParameterToList then leaves it
        /// out.
        /// </summary>
        protected static WritableParameter TryGetParamForFreq(bool alreadySet, int target)
        {
            if (alreadySet)
            {
                return null;
            }

            return new WritableParameter("Freq", target.ToString());
        }

        protected static WritableParameter TryGetParamForPacketSize(bool alreadySet, int target)
        {
            if (alreadySet)
            {
                return null;
            }

            return new WritableParameter("PacketSize", target.ToString());
        }

        protected static void TryAddParameterToList(List<InfoParameter> paramsToSet, InfoParameter parameter)
        {
            if (parameter != null)
            {
                paramsToSet.Add(parameter);
            }
        }
    }
}
