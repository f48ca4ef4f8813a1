/*
 * Builds the editable parameter panel for one SDK sensor and sends changed values back to it. Init
 * clears any earlier panel. Only for a known SDKSensor does it create one segment per writable or
 * selectable parameter, first for the sensor itself, then for each physical channel, plus a
 * sensor-parameter dropdown when the sensor reports one. SetParameters collects a parameter from
 * each segment that reports a change, groups channel ones by channel ID and passes them to the
 * sensor. Its completion callback rebuilds the panel and updates the digitization preference for
 * the stored block.
 */
using System.Collections.Generic;
using Assets.Scripts.CL;
using CL.Preferences;
using GarvoTro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class SensorParameterList : MonoBehaviour
    {
        [SerializeField] private Transform segmentParent;
        [SerializeField] private SensorParameterSegmentWritable writableSegmentPrefab;
        [SerializeField] private SensorParameterSegmentSelectable selectableSegmentPrefab;
        [SerializeField] private GameObject sensorSegment;
        [SerializeField] private TMP_Text currentSensor;
        [SerializeField] private TMP_Dropdown sensorDropdown;
        [SerializeField] private Button applyButton;
        
        /// <summary>
        /// Holds the segments for the sensor's own parameters. Channel segments are kept apart,
        /// keyed by channel ID, and that key becomes the ChannelInfo ID when changes are applied.
        /// </summary>
        private List<SensorParameterSegment> segments = new List<SensorParameterSegment>();
        private Dictionary<int, List<SensorParameterSegment>> physicalChannelSegments = new Dictionary<int, List<SensorParameterSegment>>();

        private SDKSensor sensor;
        private int blockId;
        private bool hasSensorParameter;
        
        private const string PARAMS_WERE_NOT_CHANGED_LABEL = "newcl_label_1572";
        private const string EVENT_LOCATION = "SensorParameterList";
        
        public void Init(string sensorID, int blockID)
        {
            // Hide runs first, so an unknown or non-SDK sensor ID leaves an empty panel with the
            // apply button hidden rather than the previous sensor's segments.
            Hide();

            if (SensorsController.Instance.HasSensor(sensorID))
            {
                var tmpSensor = SensorsController.Instance.GetSensor(sensorID);
                
                if (tmpSensor is SDKSensor sdkSensor)
                {
                    sensor = sdkSensor;
                    blockId = blockID;
                    applyButton.gameObject.SetActive(true);
                }
                else
                {
                    return;
                }
            }
            else
            {
                return;
            }
            
            ShowParameters();
        }

        private void ShowParameters()
        {
            ShowParametersOfMainSensor();
            ShowParametersOfRealChannels();
            TryShowSensorParameter();
            // Keeps the apply button last among its siblings after new segments have been
            // instantiated.
            applyButton.transform.SetAsLastSibling();
        }

        private void ShowParametersOfMainSensor()
        {
            // Main-sensor segments pass channel 0 and no extra label. Their channel text becomes
            // "0", but segments show it only for physical channels.
            ShowWritableParameters(sensor.SdkParams.WritableParameters, false, 0, null);
            ShowSelectableParameters(sensor.SdkParams.SelectableParameters, false, 0, null);
        }

        private void ShowParametersOfRealChannels()
        {
            foreach (var channel in sensor.SdkParams.PhysicalChannels)
            {
                // An empty extra label makes each segment show the channel ID, so channel 2 is
                // labelled "2".
                ShowWritableParameters(channel.WritableParameters, true, channel.Id, "");
                ShowSelectableParameters(channel.SelectableParameters, true, channel.Id, "");
            }
        }

        private void ShowWritableParameters(List<SDKParams.WritableParameter> parameters, bool isPhysicalChannel, int channelID, string extraLabel)
        {
            foreach (var parameter in parameters)
            {
                var segment = Instantiate(writableSegmentPrefab, segmentParent);
                segment.Init(parameter, sensor, isPhysicalChannel, string.IsNullOrEmpty(extraLabel) ? channelID.ToString() : extraLabel);

                if (isPhysicalChannel)
                {
                    AddSegmentToPhysicalChannels(segment, channelID);
                }
                else
                {
                    segments.Add(segment);
                }
            }
        }

        private void ShowSelectableParameters(List<SDKParams.SelectableParameter> parameters, bool isPhysicalChannel, int channelID, string extraLabel)
        {
            foreach (var parameter in parameters)
            {
                var segment = Instantiate(selectableSegmentPrefab, segmentParent);
                segment.Init(parameter, sensor, isPhysicalChannel, string.IsNullOrEmpty(extraLabel) ? channelID.ToString() : extraLabel);

                if (isPhysicalChannel)
                {
                    AddSegmentToPhysicalChannels(segment, channelID);
                }
                else
                {
                    segments.Add(segment);
                }
            }
        }

        private void AddSegmentToPhysicalChannels(SensorParameterSegment segment, int id)
        {
            // Creates the channel's list on first use. The writable and selectable segments of one
            // channel then share a single entry.
            if (!physicalChannelSegments.ContainsKey(id))
            {
                physicalChannelSegments.Add(id, new List<SensorParameterSegment>());
            }
            
            physicalChannelSegments[id].Add(segment);
        }

        private void TryShowSensorParameter()
        {
            var sensorParameter = sensor.TryGetSensorParameter();

            // Item1 tells whether the sensor has such a parameter, Item2 is its current value and
            // Item3 the list of choices.
            if (sensorParameter.Item1)
            {
                ShowSensorParameter(sensorParameter.Item2, sensorParameter.Item3);
            }
        }

        private void ShowSensorParameter(string value, List<string> values)
        {
            sensorSegment.SetActive(true);
            hasSensorParameter = true;
            currentSensor.text = value;
            sensorDropdown.ClearOptions();
            sensorDropdown.AddOptions(values);
            // FindIndex gives -1 when the current value is not among the choices, and that index
            // goes to the dropdown as is.
            int index = values.FindIndex(v => v == value);
            // Selects the entry without raising the dropdown's change event.
            sensorDropdown.SetValueWithoutNotify(index);
        }

        public void SetParameters()
        {
            List<SDKParams.InfoParameter> parameters = new List<SDKParams.InfoParameter>();
            
            foreach (var segment in segments)
            {
                // A segment returns false when its input is empty, cannot be parsed or equals the
                // current value.
                var tuple = segment.TryCreateParameter();

                if (tuple.Item1)
                {
                    parameters.Add(tuple.Item2);
                }
            }

            var channelsInfos = new List<SDKParams.ChannelInfo>();
            foreach (var channelSegment in physicalChannelSegments)
            {
                var channelParameters = new List<SDKParams.InfoParameter>();
                
                foreach (var segment in channelSegment.Value)
                {
                    var tuple = segment.TryCreateParameter();

                    if (tuple.Item1)
                    {
                        channelParameters.Add(tuple.Item2);
                    }
                }
                
                // Channels with no changed parameter are left out of the request.
                if (channelParameters.Count>0)
                {
                    var channelInfo = new SDKParams.ChannelInfo(channelSegment.Key, channelParameters);
                    channelsInfos.Add(channelInfo);
                }
            }
            
            // When nothing changed, the user sees a short message and the sensor is not called.
            if (parameters.Count == 0 && channelsInfos.Count == 0)
            {
                Debug.Log("All parameters already contain chosen values");
                LoadingProgress.instance.RedProgramMessageShow(PARAMS_WERE_NOT_CHANGED_LABEL, null, 1.5f, true);
                return;
            }

            SendEvent(UserEventType.EventType.SetSensorParameters, "Set parameters to sensor "+sensor.ID);
            
            // Empty lists are sent as null. AfterParametersSet runs as the completion callback.
            sensor.SetParams(parameters.Count>0?parameters:null, channelsInfos.Count>0?channelsInfos:null, null, AfterParametersSet);
        }

        private void AfterParametersSet()
        {
            // Rebuilding from scratch makes every segment show the values the sensor now reports
            // and drops any typed input.
            HideParameters();
            ShowParameters();
            TryAddOrChangeDigitizationPreference();
        }

        private void TryAddOrChangeDigitizationPreference()
        {
            // Passes the sensor's frequency as it stands after the change, so this block's
            // preference follows a new Freq value.
            LockedDigitizationPreferencesOnPages.Instance.FindPageByIdAndUpdateDigitizationPreference(blockId, sensor.ID, sensor.GetFrequency());
        }

        public void Hide()
        {
            HideParameters();
            applyButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Destroys the segments of the main sensor and of every channel and clears both
        /// collections, so a later ShowParameters starts from nothing.
        /// </summary>
        private void HideParameters()
        {
            hasSensorParameter = false;
            
            foreach (var segment in segments)
            {
                Destroy(segment.gameObject);
            }
            
            segments.Clear();
            
            foreach (var list in physicalChannelSegments.Values)
            {
                foreach (var segment in list)
                {
                    Destroy(segment.gameObject);
                }
            }
            
            physicalChannelSegments.Clear();
            sensorSegment.SetActive(false);
        }
        
        private void SendEvent(UserEventType.EventType eventType, string details)
        {
            EventProcessor.Instance.AddEvent(eventType, EVENT_LOCATION, new EventDetails(details));
        }
    }
}
