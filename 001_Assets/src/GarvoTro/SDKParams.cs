/*
 * Parses a device's JSON parameter description into typed parameter lists and channel objects,
 * answers typed queries about them, and builds JSON payloads for sending settings back. The
 * constructor deserializes the string, and ParseParams sorts each "params" entry into selectable,
 * writable or info lists according to whether it has "valueList" and "readonly". Every entry of
 * "channels" and "calculatedChannels" becomes a ChannelInfo whose own params go through the same
 * sorting. The results are wrapped in a ParamsData snapshot that shares the parameter objects, so
 * setters here change what later gets serialized. The CreateParams methods copy the header into a
 * fresh ParamsData, and GetCharArrayToSet serializes it with nulls skipped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Scripts.CL;
using UnityEngine;

namespace GarvoTro
{
    /// <summary>
    /// Holds one parsed device description and exposes getters and setters keyed by the parameter
    /// id constants below. All parsing happens once, in the constructor.
    /// </summary>
    public class SDKParams : IChannelInfoGetter
    {
        // common params
        private const string MIN_VALUE_ID = "MinValue";
        private const string MAX_VALUE_ID = "MaxValue";
        private const string UNITS_ID = "Units";
        private const string CAPTION_ID = "Caption";
        private const string MIN_FREQ_ID = "MinFreq";
        private const string MAX_FREQ_ID = "MaxFreq";
        public const string FREQ_ID = "Freq";
        public const string FREQ_LABEL = "newcl_label_1354";
        public const string START_LEVEL_ID = "StartLevel";

        // sound sensor params
        private const string SENSOR_ID = "Sensor";
        public const string SRC_CHANNEL_ID = "SrcChannel";
        public const string PACKET_SIZE_ID = "PacketSize";
        public const string SOUND_SENSOR_MODE_ID = "NoiseLevel";
        
        /// <summary>
        /// Per-channel selectable parameter whose value is one of the two single-letter codes
        /// below; TryGetOscilloscopeSignalMode maps them to a bool.
        /// </summary>
        public const string CHANNEL_SIGNAL_TYPE_ID = "ChannelSignalType";
        public const string DIRECT_CURRENT = "D";
        public const string ALTERNATE_CURRENT = "A";

        /// <summary>
        /// Selectable parameter whose wire values "0", "1" and "N" map to OscilloscopeSyncMode;
        /// TryGetOscilloscopeSyncMode reads them and OscilloscopeSyncModeToString writes them.
        /// </summary>
        public const string START_CHANNEL_ID = "StartChannel";
        public const string SYNC_CHANNEL_FIRST = "0";
        public const string SYNC_CHANNEL_SECOND = "1";
        public const string SYNC_CHANNEL_NONE = "N";

        /// <summary>
        /// Snapshot built at the end of SetData. Its Params array holds the same instances as the
        /// three lists, so edits to a list entry also appear here.
        /// </summary>
        private ParamsData paramsData;
        public ChannelInfo[] PhysicalChannels => paramsData.PhysicalChannels;
        /// <summary>
        /// Parameters with selectable values.
        /// </summary>
        public List<SelectableParameter> SelectableParameters { get; private set; } = new List<SelectableParameter>();
        /// <summary>
        /// Parameters that can be changed by user.
        /// </summary>
        public List<WritableParameter> WritableParameters { get; private set; } = new List<WritableParameter>();

        /// <summary>
        /// Read-only entries and entries without a "readonly" key; the range, units, caption and
        /// min/max frequency getters search only this list.
        /// </summary>
        private List<InfoParameter> infoParameters = new List<InfoParameter>();

        public SDKParams(string data)
        {
            SetData(data);
        }

        /// <summary>
        /// The input must be a JSON object with a "params" array, because ParseParams enumerates it
        /// directly. "channels" and "calculatedChannels" are optional and become empty arrays when
        /// absent. Params are parsed first because ParamsData needs the combined array.
        /// </summary>
        private void SetData(string data)
        {
            var joData = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(data);

            ParseParams(joData.Value<Newtonsoft.Json.Linq.JArray>("params"), SelectableParameters, WritableParameters, infoParameters);

            var calculatedChannels = new List<ChannelInfo>();
            var jaCalculated = joData.Value<Newtonsoft.Json.Linq.JArray>("calculatedChannels");
            if (jaCalculated != null)
            {
                foreach (var channel in jaCalculated.Children())
                {
                    var channelInfo = new ChannelInfo(channel);
                    calculatedChannels.Add(channelInfo);
                }
            }

            var physicalChannels = new List<ChannelInfo>();
            var jaChannels = joData.Value<Newtonsoft.Json.Linq.JArray>("channels");
            if (jaChannels != null)
            {
                foreach (var channel in jaChannels.Children())
                {
                    var channelInfo = new ChannelInfo(channel);
                    physicalChannels.Add(channelInfo);
                }
            }

            // The combined array is ordered selectables, then writables, then infos, whatever
            // order the JSON used.
            paramsData = new ParamsData(joData, GetAllParamsAsArray(SelectableParameters, WritableParameters, infoParameters), calculatedChannels.ToArray(), physicalChannels.ToArray());
        }

        /// <summary>
        /// Static so ChannelInfo can reuse the same rules. An entry with "valueList" becomes
        /// selectable. Otherwise a "readonly" key set to true makes an info, and one set to false
        /// makes a writable, except Freq, which gets a generated list. With no "readonly" key the
        /// entry becomes an info marked read-only. Entries without an "id" are logged and skipped.
        /// </summary>
        private static void ParseParams(Newtonsoft.Json.Linq.JArray paramsArray, List<SelectableParameter> selectables, List<WritableParameter> writables, List<InfoParameter> infos)
        {
            foreach (var item in paramsArray.Children())
            {
                if (item.Value<string>("id") == null)
                {
                    Debug.LogError($"NotSupported params data (found no id field){item}");
                    continue;
                }
                if (item.Value<Newtonsoft.Json.Linq.JArray>("valueList") != null)
                {
                    var param = new SelectableParameter(item);
                    selectables.Add(param);
                }
                else
                {
                    // Reading the key as a string only tests that it is present; the boolean
                    // itself is read on the next step.
                    if (item.Value<string>("readonly") != null)
                    {
                        if (item.Value<bool>("readonly"))
                        {
                            var param = new InfoParameter(item);
                            infos.Add(param);
                        }
                        else
                        {
                            // Freq arrives as a plain writable value, so a value list is
                            // synthesized to let it be shown as a selectable choice.
                            if (item.Value<string>("id") == FREQ_ID)
                            {
                                CreateSelectableFrequencyParameter(paramsArray, item, selectables);
                            }
                            else
                            {
                                var param = new WritableParameter(item);
                                writables.Add(param);
                            }
                        }
                    }
                    else
                    {
                        var param = InfoParameter.CreateWithoutReadOnly(item);
                        infos.Add(param);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a 1-2-5 series per decade, kept within [MinFreq, MaxFreq]. Example with min 10
        /// and max 1000: decade 1 gives nothing, decade 10 gives 10, 20, 50, decade 100 gives 100,
        /// 200, 500, and decade 1000 gives only 1000; the loop then stops at 10000. If max is below
        /// 1 the list is empty. MinFreq and MaxFreq must both be in the same array, because First
        /// has no fallback.
        /// </summary>
        private static void CreateSelectableFrequencyParameter(Newtonsoft.Json.Linq.JArray paramsArray, Newtonsoft.Json.Linq.JToken item, List<SelectableParameter> selectables)
        {
            var minFreq = paramsArray.First(x => x.Value<string>("id") == MIN_FREQ_ID).Value<int>("value");
            var maxFreq = paramsArray.First(x => x.Value<string>("id") == MAX_FREQ_ID).Value<int>("value");
            var valueList = new List<string>();
            var mults = new int[] { 1, 2, 5 };
            for (int i = 1; i <= maxFreq; i *= 10)
            {
                foreach (var m in mults)
                {
                    var v = m * i;
                    if (v < minFreq || v > maxFreq) continue;
                    valueList.Add(v.ToString());
                }
            }

            // Writes the list into the source token itself so the SelectableParameter constructor
            // finds "valueList" as if the device had sent it.
            item["valueList"] = Newtonsoft.Json.Linq.JArray.FromObject(valueList);
            var param = new SelectableParameter(item);
            selectables.Add(param);
        }

        /// <summary>
        /// Header plus the given parameters only; name and both channel arrays are null, so
        /// serialization leaves them out.
        /// </summary>
        public ParamsData CreateParamsForChangingChannel(List<InfoParameter> parameters)
        {
            return paramsData.CreateParamsForChangingChannel(parameters.ToArray());
        }

        /// <summary>
        /// Null lists pass through as null arrays, so each missing part is simply omitted from the
        /// serialized payload.
        /// </summary>
        public ParamsData CreateParamsForSetting(List<InfoParameter> parameters, List<ChannelInfo> physicalChannels, List<ChannelInfo> calculatedChannels)
        {
            return paramsData.CreateParamsForSetting(parameters?.ToArray(), physicalChannels?.ToArray(), calculatedChannels?.ToArray());
        }

        /// <summary>
        /// NullValueHandling.Ignore is what drops the null name and any null arrays set by the
        /// CreateParams methods. The JSON is logged before it is returned as characters.
        /// </summary>
        public char[] GetCharArrayToSet(ParamsData dataToSet)
        {
            var serSettings = new Newtonsoft.Json.JsonSerializerSettings
            {
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
            };
            var jsonStr = Newtonsoft.Json.JsonConvert.SerializeObject(dataToSet, serSettings);
            Debug.Log("Gonna set parameters: " + jsonStr);
            return jsonStr.ToCharArray();
        }

        /// <summary>
        /// Expects MinValue and MaxValue among the info parameters. Parsing uses the invariant
        /// culture, so "0.5" reads the same on every system locale; unparseable text yields 0 for
        /// that end.
        /// </summary>
        public UnityEngine.Vector2 GetValueRange()
        {
            var minValueParam = infoParameters.Find(param => param.Id == MIN_VALUE_ID);
            var maxValueParam = infoParameters.Find(param => param.Id == MAX_VALUE_ID);

            var style = NumberStyles.Float;
            var invariant = CultureInfo.InvariantCulture;

            float.TryParse(minValueParam.Value, style, invariant, out float minValue);
            float.TryParse(maxValueParam.Value, style, invariant, out float maxValue);

            return new UnityEngine.Vector2(minValue, maxValue);
        }

        /// <summary>
        /// Returns an empty string rather than null when the device sends no Units entry.
        /// </summary>
        public string GetUnits()
        {
            var unitsParam = infoParameters.Find(param => param.Id == UNITS_ID);
            if (unitsParam == null)
            {
                return "";
            }
            return unitsParam.Value;
        }

        public string GetCaption()
        {
            var captionParam = infoParameters.Find(param => param.Id == CAPTION_ID);
            if (captionParam == null)
            {
                return "";
            }
            return captionParam.Value;
        }

        /// <summary>
        /// Looks only among info parameters. The current culture is used, and unparseable text
        /// returns 0.
        /// </summary>
        public int GetMinFrequency()
        {
            var freqParam = infoParameters.Find(param => param.Id == MIN_FREQ_ID);
            int.TryParse(freqParam.Value, out var minFreq);
            return minFreq;
        }

        public int GetMaxFrequency()
        {
            var freqParam = infoParameters.Find(param => param.Id == MAX_FREQ_ID);
            int.TryParse(freqParam.Value, out var maxFreq);
            return maxFreq;
        }

        /// <summary>
        /// Searches only writable parameters. Returns false both when the id is missing and when
        /// the text is not an integer; value is 0 in either case.
        /// </summary>
        public bool TryGetParameterValueInt(string id, out int value)
        {
            if (WritableParameters.Any(param => param.Id == id))
            {
                if (int.TryParse(WritableParameters.First(param => param.Id == id).Value, out value))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                value = 0;
                return false;
            }
        }

        /// <summary>
        /// Same as the int version, but parses with the invariant culture so a decimal point is
        /// always accepted.
        /// </summary>
        public bool TryGetParameterValueFloat(string id, out float value)
        {
            if (WritableParameters.Any(param => param.Id == id))
            {
                if (float.TryParse(WritableParameters.First(param => param.Id == id).Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                value = 0.0f;
                return false;
            }
        }

        /// <summary>
        /// Freq is looked up in the selectable list because ParseParams moved it there. It is
        /// expected to exist.
        /// </summary>
        public int GetCurrentFrequency()
        {
            var frequencyParam = SelectableParameters.Find(param => param.Id == FREQ_ID);
            int.TryParse(frequencyParam.Value, out var frequency);
            return frequency;
        }

        /// <summary>
        /// Yields -1 when there is no PacketSize parameter, but 0 when one exists with non-integer
        /// text, because TryParse resets the output.
        /// </summary>
        public bool TryGetPacketSize(out int size)
        {
            size = -1;

            var param = WritableParameters.FirstOrDefault(param => param.Id == PACKET_SIZE_ID);
            if (param == null) return false;

            return int.TryParse(param.Value, out size);
        }

        /// <summary>
        /// A value of 0 means oscilloscope mode. Any other integer, e.g. "1", still returns true
        /// but with the flag false; non-integer text returns false.
        /// </summary>
        public bool TryGetSoundSensorMode(out bool oscilloscopeModeEnabled)
        {
            oscilloscopeModeEnabled = false;

            var param = SelectableParameters.FirstOrDefault(param => param.Id == SOUND_SENSOR_MODE_ID);
            if (param == null) return false;

            if(int.TryParse(param.Value, out var value))
            {
                oscilloscopeModeEnabled = (value == 0);
                return true;
            }
            return false;
        }
        /// <summary>
        /// On an unrecognized value an error is logged and false is returned, with mode left at
        /// FirstChannel.
        /// </summary>
        public bool TryGetOscilloscopeSyncMode(out OscilloscopeSyncMode mode)
        {
            mode = OscilloscopeSyncMode.FirstChannel;

            var param = SelectableParameters.FirstOrDefault(param => param.Id == START_CHANNEL_ID);
            if (param == null) return false;

            if(param.Value == SYNC_CHANNEL_FIRST)
            {
                mode = OscilloscopeSyncMode.FirstChannel;
                return true;
            }
            if (param.Value == SYNC_CHANNEL_SECOND)
            {
                mode = OscilloscopeSyncMode.SecondChannel;
                return true;
            }
            if (param.Value == SYNC_CHANNEL_NONE)
            {
                mode = OscilloscopeSyncMode.None;
                return true;
            }
            Debug.LogError("Failed to get oscilloscope sync mode");

            return false;
        }

        /// <summary>
        /// channel is a position in PhysicalChannels, not the channel's "idx"; a position at or
        /// past the array length returns false. "A" gives ac true and "D" gives false; any other
        /// text logs an error.
        /// </summary>
        public bool TryGetOscilloscopeSignalMode(int channel, out bool ac)
        {
            ac = false;

            if (PhysicalChannels == null || PhysicalChannels.Length < channel + 1) return false;

            var param = PhysicalChannels[channel].SelectableParameters.FirstOrDefault(param => param.Id == CHANNEL_SIGNAL_TYPE_ID);
            if (param == null) return false;

            if (param.Value == ALTERNATE_CURRENT)
            {
                ac = true;
                return true;
            }
            if(param.Value == DIRECT_CURRENT)
            {
                ac = false;
                return true;
            }
            Debug.LogError("Error occured while trying to get Oscilloscope mode");

            return false;
        }

        /// <summary>
        /// The third element is filled from the parameter's Values list (the selectable options).
        /// When Sensor is absent, the result is false, an empty string and null.
        /// </summary>
        public (bool hasSensorParam, string value, List<string> valueDescriptions) TryGetSensorParameter()
        {
            var param = SelectableParameters.FirstOrDefault(param => param.Id == SENSOR_ID);
            if (param == null)
            {
                return (false, "", null);
            }
            return (true, param.Value, param.Values);
        }

        public string GetName()
        {
            return paramsData.Name;
        }

        /// <summary>
        /// int.Parse is used for the current value and for every option, so non-integer text throws
        /// a FormatException instead of returning false.
        /// </summary>
        public (bool hasParam, int value, List<int> valueOptions) TryGetSrcChannel()
        {
            var param = SelectableParameters.FirstOrDefault(param => param.Id == SRC_CHANNEL_ID);
            if (param == null)
            {
                return (false, -1, null);
            }
            return (true, int.Parse(param.Value), param.Values.Select(int.Parse).ToList());
        }

        /// <summary>
        /// Changes the shared parameter object, so the new value also appears in paramsData.Params
        /// and in any payload built from it. The value is not checked against the generated list.
        /// </summary>
        public void SetFrequency(int value)
        {
            var frequencyParam = SelectableParameters.Find(param => param.Id == FREQ_ID);
            frequencyParam.Value = value.ToString();
        }

        /// <summary>
        /// Like SetFrequency, this changes the shared object; a Sensor entry must exist.
        /// </summary>
        public void SetSensorParameter(string value)
        {
            var sensorParam = SelectableParameters.Find(param => param.Id == SENSOR_ID);
            sensorParam.Value = value;
        }

        /// <summary>
        /// Adds the same instances rather than copies, which is why later value changes reach
        /// ParamsData.
        /// </summary>
        private static InfoParameter[] GetAllParamsAsArray(List<SelectableParameter> selectables, List<WritableParameter> writables, List<InfoParameter> infos)
        {
            var allParams = new List<InfoParameter>();
            foreach (var item in selectables)
            {
                allParams.Add(item);
            }
            foreach (var item in writables)
            {
                allParams.Add(item);
            }
            foreach (var item in infos)
            {
                allParams.Add(item);
            }

            return allParams.ToArray();
        }

        /// <summary>
        /// Virtual channels are the ones parsed from "calculatedChannels".
        /// </summary>
        public ChannelInfo[] GetVirtualChannels()
        {
            return paramsData.CalculatedChannels;
        }

        /// <summary>
        /// Compares against each channel's idx converted with VirtualIdToHardware; First throws if
        /// no channel matches.
        /// </summary>
        public ChannelInfo GetVirtualChannelByHWID(int hwid)
        {
            return paramsData.CalculatedChannels.First(ch => ch.IdAsHardware == hwid);
        }

        /// <summary>
        /// Matches on the channel's "idx" value, unlike TryGetOscilloscopeSignalMode, which uses
        /// the array position.
        /// </summary>
        public (bool success, ChannelInfo channel) GetChannelByID(int id)
        {
            var channel = paramsData.PhysicalChannels.FirstOrDefault(ch => ch.Id == id);
            if(channel == null)
            {
               return (false, null);
            }
            return (true, channel);
        }

        /// <summary>
        /// Inverse of the parsing in TryGetOscilloscopeSyncMode; a value outside the three members
        /// throws.
        /// </summary>
        public static string OscilloscopeSyncModeToString(OscilloscopeSyncMode mode)
        {
            switch(mode)
            {
                case OscilloscopeSyncMode.FirstChannel:
                    return SYNC_CHANNEL_FIRST;
                case OscilloscopeSyncMode.SecondChannel:
                    return SYNC_CHANNEL_SECOND;
                case OscilloscopeSyncMode.None:
                    return SYNC_CHANNEL_NONE;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }

        /// <summary>
        /// Header fields that every payload carries; the JsonProperty names give the wire keys. The
        /// protected constructor lets ParamsData fill the fields from a JObject.
        /// </summary>
        public class HeaderParamsData
        {
            [Newtonsoft.Json.JsonProperty("fw_date")]
            public string FwDate;
            [Newtonsoft.Json.JsonProperty("fw_version")]
            public string FwVersion;
            [Newtonsoft.Json.JsonProperty("id")]
            public string Id;
            [Newtonsoft.Json.JsonProperty("serialNumber")]
            public string SerialNumber;
            [Newtonsoft.Json.JsonProperty("params_version")]
            public string ParamsVersion;

            public HeaderParamsData(string fwDate, string fwVersion, string id, string serialNumber, string paramsVersion)
            {
                FwDate = fwDate;
                FwVersion = fwVersion;
                Id = id;
                SerialNumber = serialNumber;
                ParamsVersion = paramsVersion;
            }

            protected HeaderParamsData() { }
        }

        /// <summary>
        /// Serialized shape of a whole description; null members are dropped by GetCharArrayToSet.
        /// </summary>
        public class ParamsData : HeaderParamsData
        {
            [Newtonsoft.Json.JsonProperty("name")]
            public string Name;
            [Newtonsoft.Json.JsonProperty("params")]
            public InfoParameter[] Params;
            [Newtonsoft.Json.JsonProperty("channels")]
            public ChannelInfo[] PhysicalChannels;
            [Newtonsoft.Json.JsonProperty("calculatedChannels")]
            public ChannelInfo[] CalculatedChannels;

            public ParamsData(string fwDate, string fwVersion, string id, string serialNumber, string name, string paramsVersion, InfoParameter[] sensorParams, ChannelInfo[] calculatedChannels, ChannelInfo[] physicalChannels) : base(fwDate, fwVersion, id, serialNumber, paramsVersion)
            {
                Name = name;
                Params = sensorParams;
                CalculatedChannels = calculatedChannels;
                PhysicalChannels = physicalChannels;
            }

            /// <summary>
            /// Header values are read straight from the source object, so missing keys leave those
            /// fields null; the parameters and channels arrive already parsed.
            /// </summary>
            public ParamsData(Newtonsoft.Json.Linq.JObject jData, InfoParameter[] parameters, ChannelInfo[] calculatedChannels, ChannelInfo[] physicalChannels)
            {
                FwDate = jData.Value<string>("fw_date");
                FwVersion = jData.Value<string>("fw_version");
                Id = jData.Value<string>("id");
                SerialNumber = jData.Value<string>("serialNumber");
                Name = jData.Value<string>("name");
                ParamsVersion = jData.Value<string>("params_version");
                Params = parameters;
                CalculatedChannels = calculatedChannels;
                PhysicalChannels = physicalChannels;
            }

            /// <summary>
            /// Name is passed as null so the payload omits it; the header stays identical to the
            /// parsed one.
            /// </summary>
            public ParamsData CreateParamsForSetting(InfoParameter[] parameters, ChannelInfo[] physicalChannels, ChannelInfo[] calculatedChannels)
            {
                return new ParamsData(FwDate, FwVersion, Id, SerialNumber, null, ParamsVersion, parameters, calculatedChannels, physicalChannels);
            }

            public ParamsData CreateParamsForChangingChannel(InfoParameter[] parameters)
            {
                return new ParamsData(FwDate, FwVersion, Id, SerialNumber, null, ParamsVersion, parameters, null, null);
            }
        }

        /// <summary>
        /// One physical or calculated channel with its own parameter set, sorted by the same rules
        /// as the device-level params.
        /// </summary>
        public class ChannelInfo : IChannelInfoGetter
        {
            [Newtonsoft.Json.JsonPropertyAttribute("idx")]
            public int Id;
            [Newtonsoft.Json.JsonPropertyAttribute("params")]
            public InfoParameter[] Params;
            [Newtonsoft.Json.JsonIgnore]
            public List<SelectableParameter> SelectableParameters { get; private set; } = new List<SelectableParameter>();
            [Newtonsoft.Json.JsonIgnore]
            public List<WritableParameter> WritableParameters { get; private set; } = new List<WritableParameter>();

            [Newtonsoft.Json.JsonIgnore]
            public int IdAsHardware => VirtualIdToHardware(Id);

            /// <summary>
            /// Maps idx to a negative hardware id: 0 becomes -1 and 2 becomes -3.
            /// HardwareIdToVirtual reverses it, turning -3 back into 2.
            /// </summary>
            public static int VirtualIdToHardware(int virtualChannel)
            {
                return -virtualChannel - 1;
            }

            public static int HardwareIdToVirtual(int hwid)
            {
                return -(hwid + 1);
            }

            private List<InfoParameter> infoParameters = new List<InfoParameter>();
            private const string CHANNEL_LABEL = "newcl_label_1528";

            /// <summary>
            /// The token must contain a "params" array, because ParseParams enumerates it without a
            /// null check.
            /// </summary>
            public ChannelInfo(Newtonsoft.Json.Linq.JToken jData)
            {
                Id = jData.Value<int>("idx");
                ParseParams(jData.Value<Newtonsoft.Json.Linq.JArray>("params"), SelectableParameters, WritableParameters, infoParameters);
                Params = GetAllParamsAsArray(SelectableParameters, WritableParameters, infoParameters);
            }

            /// <summary>
            /// Fills only Id and Params; the typed lists stay empty, so GetUnits returns "" and
            /// GetCaption falls back to the label.
            /// </summary>
            public ChannelInfo(int id, List<InfoParameter> parameters)
            {
                Id = id;
                Params = parameters.ToArray();
            }

            /// <summary>
            /// Same rules as the device-level version, applied to this channel's info parameters.
            /// </summary>
            public UnityEngine.Vector2 GetValueRange()
            {
                var minValueParam = infoParameters.Find(param => param.Id == MIN_VALUE_ID);
                var maxValueParam = infoParameters.Find(param => param.Id == MAX_VALUE_ID);

                var style = NumberStyles.Float;
                var invariant = CultureInfo.InvariantCulture;

                float.TryParse(minValueParam.Value, style, invariant, out float minValue);
                float.TryParse(maxValueParam.Value, style, invariant, out float maxValue);

                return new UnityEngine.Vector2(minValue, maxValue);
            }

            public string GetUnits()
            {
                var unitsParam = infoParameters.Find(param => param.Id == UNITS_ID);
                if (unitsParam == null)
                {
                    return "";
                }
                return unitsParam.Value;
            }

            /// <summary>
            /// Without a Caption entry, the localized label text is followed by a space and the
            /// idx, e.g. label then "3".
            /// </summary>
            public string GetCaption()
            {
                var captionParam = infoParameters.Find(param => param.Id == CAPTION_ID);
                if (captionParam == null)
                {
                    return $"{LanguageControl.languagecontrol.GetbyIndex(CHANNEL_LABEL)} {Id}";
                }
                return captionParam.Value;
            }
        }

        /// <summary>
        /// Values come from "valueList", which must exist. When "valueDescription" is missing, an
        /// error is logged and the values themselves serve as descriptions. Both lists are
        /// JsonIgnore, so only id, value and readonly are sent.
        /// </summary>
        public class SelectableParameter : InfoParameter
        {
            [Newtonsoft.Json.JsonIgnore]
            public List<string> Values;
            [Newtonsoft.Json.JsonIgnore]
            public List<string> ValueDescriptions;

            public SelectableParameter(Newtonsoft.Json.Linq.JToken data) : base(data)
            {
                Values = data.Value<Newtonsoft.Json.Linq.JArray>("valueList").ToObject<List<string>>();
                if (data.Value<Newtonsoft.Json.Linq.JArray>("valueDescription") != null)
                {
                    ValueDescriptions = data.Value<Newtonsoft.Json.Linq.JArray>("valueDescription").ToObject<List<string>>();
                }
                else
                {
                    Debug.LogError("Can't detect selectable value descriptions");
                    ValueDescriptions = new List<string>(Values);
                }
            }
        }

        /// <summary>
        /// Optional bounds kept as raw text, with a flag telling whether the key was present; they
        /// are never serialized.
        /// </summary>
        public class WritableParameter : InfoParameter
        {
            [Newtonsoft.Json.JsonIgnore]
            public (bool set, string value) MinValue;
            [Newtonsoft.Json.JsonIgnore]
            public (bool set, string value) MaxValue;

            public WritableParameter(Newtonsoft.Json.Linq.JToken data) : base(data)
            {
                if (data.Value<string>("minValue") != null)
                {
                    MinValue = (true, data.Value<string>("minValue"));
                }
                else
                {
                    MinValue = (false, null);
                }

                if (data.Value<string>("maxValue") != null)
                {
                    MaxValue = (true, data.Value<string>("maxValue"));
                }
                else
                {
                    MaxValue = (false, null);
                }
            }

            /// <summary>
            /// Overrides the ReadOnly true set by the base constructor.
            /// </summary>
            public WritableParameter(string id, string value) : base(id, value)
            {
                ReadOnly = false;
            }
        }

        /// <summary>
        /// Base of all parameters; only id, value and readonly are serialized. The subclasses add
        /// data that is read but not sent back.
        /// </summary>
        public class InfoParameter
        {
            [Newtonsoft.Json.JsonPropertyAttribute("id")]
            public string Id;

            [Newtonsoft.Json.JsonPropertyAttribute("value")]
            public string Value;

            [Newtonsoft.Json.JsonPropertyAttribute("readonly")]
            public bool ReadOnly;

            public InfoParameter(Newtonsoft.Json.Linq.JToken data)
            {
                Id = data.Value<string>("id");
                Value = data.Value<string>("value");
                ReadOnly = data.Value<bool>("readonly");
            }

            /// <summary>
            /// Used by CreateWithoutReadOnly and by WritableParameter, which then clears the flag.
            /// </summary>
            protected InfoParameter(string id, string value)
            {
                Id = id;
                Value = value;
                ReadOnly = true;
            }

            /// <summary>
            /// For entries with no "readonly" key; they end up marked read-only.
            /// </summary>
            public static InfoParameter CreateWithoutReadOnly(Newtonsoft.Json.Linq.JToken data)
            {
                var id = data.Value<string>("id");
                var value = data.Value<string>("value");
                return new InfoParameter(id, value);
            }
        }

        /// <summary>
        /// The numeric values are not the wire format; OscilloscopeSyncModeToString gives "0", "1"
        /// and "N".
        /// </summary>
        public enum OscilloscopeSyncMode {
            FirstChannel = 0,
            SecondChannel = 1,
            None = 2
        }
    }
}
