/*
 * Models a single-channel sensor of one SensorType and implements ISensor. Incoming samples go in
 * through SetNewValues, and only the first value of each sample is used. SetAdditionalValues
 * records the largest absolute value and queues the change from the previous reading; then the new
 * reading is stored and forwarded to SensorsController as SensorOutputData. Names, units and
 * ranges are chosen by Type, and names are fetched from LanguageControl. The packet, oscilloscope
 * and virtual-channel queries report the feature as not available.
 */
using System;
using System.Collections.Generic;
using GarvoTro;
using static GarvoTro.SDKParams;
using UnityEngine;

public partial class NauraSensor : ISensor
{
    public SensorData SensorData { get; set; }
    public SensorType Type => SensorData.sensorType;
    /// <summary>
    /// Each access reads the sensor-specific data from SensorData again; no value is cached here.
    /// </summary>
    public string ID => SensorData.GetSpecificData<NauraSensorData>().id;
    public float CurrentValue => currentValue;
    public int ActiveHardwarePort => SensorData.GetSpecificData<NauraSensorData>().hardwarePort;
    public bool IsMulti => SensorData.IsMulti;
    public int ChannelsCount { get; }
    
    /// <summary>
    /// These label ids are looked up in LanguageControl's localized table by GetSensorName.
    /// </summary>
    private const string SENSOR_ACIDITY_LABEL = "interface_label_1214";

    private const string SENSOR_ELECTRICITY_LABEL = "interface_label_1215";

    private const string SENSOR_MAGNET_LABEL = "interface_label_1216";

    private const string SENSOR_SOUND_LABEL = "interface_label_1217";

    private const string SENSOR_LIGHT_LABEL = "interface_label_1218";

    private const string SENSOR_PULSE_LABEL = "interface_label_1219";
    
    private const string SENSOR_POWER_LABEL = "interface_label_1220";
    
    private const string SENSOR_TEMPERATURE_LABEL = "interface_label_1221";
    
    private const string SENSOR_HUMIDITY_LABEL = "newcl_label_1292";
    
    private const string SENSOR_ELECTROCONDUCTIVITY_LABEL = "newcl_label_1294";
    
    private const string SENSOR_OXYGEN_LABEL = "newcl_label_1295";
    
    private const string SENSOR_CARBON_DIOXIDE_LABEL = "newcl_label_1296";
    
    private const string SENSOR_IONIZING_RADIATION_LABEL = "newcl_label_1297";
    
    /// <summary>
    /// Holds the last processed value. It starts at 0, not NaN, so the first sample is queued as
    /// its difference from 0.
    /// </summary>
    protected float currentValue;

    /// <summary>
    /// Holds the largest absolute sample seen so far; SetAdditionalValues only ever raises it.
    /// </summary>
    public double maxCurrentValue = 0;

    /// <summary>
    /// Holds the newest SPLINE_POINTS_COUNT (10) differences; the oldest is dropped once an
    /// eleventh arrives.
    /// </summary>
    public readonly Queue<double> SplinePoints = new Queue<double>();
    protected const int SPLINE_POINTS_COUNT = 10;

    protected const int MAXDATABUFF = 10000;

    public List<double> currentProcessed = new List<double>();
    protected List<double> ValuesArray = new List<double>();
    protected List<double> TimeValuesArray = new List<double>();
    protected List<bool> Filling = new List<bool>();
    protected double[] Data = new double[SPLINE_POINTS_COUNT + 1];

    /// <summary>
    /// The type is fixed here, and the specific data starts from NauraSensorData defaults.
    /// </summary>
    public NauraSensor(SensorType type)
    {
        SensorData = SensorData.CreateDefault(type);
        SensorData.specificData = NauraSensorData.CreateDefault();
    }

    public void InitializeSensor<T>(string sensorName, List<SensorType> sensorTypes, T specificSensorData)
    {
        SensorData.InitializeData(sensorName, sensorTypes, specificSensorData);
    }

    /// <summary>
    /// The channel argument is ignored; each sensor object has one channel.
    /// </summary>
    public void SetNewValues(List<float> values, int channel)
    {
        SetNewProcessedAndRawValues(values);
    }

    /// <summary>
    /// Worked example: previous reading 2.0 and new value -3.5 raise maxCurrentValue to 3.5 (if it
    /// was lower), and -5.5 is queued.
    /// </summary>
    protected void SetAdditionalValues(double value)
    {
        if (Math.Abs(value) > maxCurrentValue)
        {
            maxCurrentValue = Math.Abs(value);
        }
        
        // When the previous reading is NaN, the raw value is queued in place of a difference.
        if (!float.IsNaN(currentValue))
        {
            value = GetFluxionValue(value);
        }

        SplinePoints.Enqueue(value);

        if (SplinePoints.Count > SPLINE_POINTS_COUNT)
        {
            SplinePoints.Dequeue();
        }
    }

    public string GetSensorName()
    {
        return GetSensorName(Type);
    }

    /// <summary>
    /// Static, so callers can name a type without a sensor instance. It needs
    /// LanguageControl.languagecontrol to be set. Types without a case give "unknown", and a
    /// missing label gives KEY_NOT_FOUND.
    /// </summary>
    public static string GetSensorName(SensorType type)
    {
        switch (type)
        {
            case SensorType.Ph:
                return LanguageControl.languagecontrol.GetbyIndex(SENSOR_ACIDITY_LABEL);
            case SensorType.Electricity:
                return LanguageControl.languagecontrol.GetbyIndex(SENSOR_ELECTRICITY_LABEL);
            case SensorType.Magnet:
                return LanguageControl.languagecontrol.GetbyIndex(SENSOR_MAGNET_LABEL);
            case SensorType.Sound:
                return LanguageControl.languagecontrol.GetbyIndex(SENSOR_SOUND_LABEL);
            case SensorType.Light:
                return LanguageControl.languagecontrol.GetbyIndex(SENSOR_LIGHT_LABEL);
            case SensorType.Pulse:
                return LanguageControl.languagecontrol.GetbyIndex(SENSOR_PULSE_LABEL);
            case SensorType.Power:
                return LanguageControl.languagecontrol.GetbyIndex(SENSOR_POWER_LABEL);
            case SensorType.Temperature:
                return LanguageControl.languagecontrol.GetbyIndex(SENSOR_TEMPERATURE_LABEL);
            case SensorType.Humidity:
                return LanguageControl.languagecontrol.GetbyIndex(SENSOR_HUMIDITY_LABEL);
            case SensorType.ElectroConductivity:
                return LanguageControl.languagecontrol.GetbyIndex(SENSOR_ELECTROCONDUCTIVITY_LABEL);
            case SensorType.Oxygen:
                return LanguageControl.languagecontrol.GetbyIndex(SENSOR_OXYGEN_LABEL);
            case SensorType.CarbonDioxide:
                return LanguageControl.languagecontrol.GetbyIndex(SENSOR_CARBON_DIOXIDE_LABEL);
            case SensorType.IonizingRadiation:
                return LanguageControl.languagecontrol.GetbyIndex(SENSOR_IONIZING_RADIATION_LABEL);
            default:
                return "unknown";
        }
    }

    /// <summary>
    /// The measuring range of the sensor's type (the same ranges the emulator slider offers); one
    /// channel per sensor object, so the channel argument is not used.
    /// </summary>
    public Vector2 GetValueRange(int channel)
    {
        switch (Type)
        {
            case SensorType.Temperature: return new Vector2(-20, 110);
            case SensorType.Light: return new Vector2(0, 1050);
            case SensorType.Sound: return new Vector2(0, 2);
            case SensorType.Electricity: return new Vector2(-5, 5);
            case SensorType.Magnet: return new Vector2(-40.5f, 40.5f);
            case SensorType.Ph: return new Vector2(1, 13);
            case SensorType.Pulse: return new Vector2(0, 150);
            case SensorType.Power: return new Vector2(0, 200);
            default: return new Vector2(0, 100);
        }
    }

    /// <summary>
    /// Units of the sensor's type; the sound sensor gives a unitless loudness index.
    /// </summary>
    public string GetUnits(int channel)
    {
        switch (Type)
        {
            case SensorType.Temperature: return "°C";
            case SensorType.Light: return "lx";
            case SensorType.Electricity: return "V";
            case SensorType.Magnet: return "mT";
            case SensorType.Ph: return "pH";
            case SensorType.Pulse: return "bpm";
            case SensorType.Power: return "kPa";
            case SensorType.Humidity: return "%";
            case SensorType.ElectroConductivity: return "mS/cm";
            case SensorType.Oxygen: return "%";
            case SensorType.CarbonDioxide: return "ppm";
            case SensorType.IonizingRadiation: return "µSv/h";
            default: return string.Empty;
        }
    }

    public string GetCaption(int channel)
    {
        return GetSensorName();
    }

    /// <summary>
    /// For example, a temperature sensor gives its localized name followed by ", °C". Types with no
    /// units end in ", " with nothing after it.
    /// </summary>
    public string GetCaptionAndUnitsLabel(int channel)
    {
        return GetCaption(channel) + ", " + GetUnits(channel);
    }

    /// <summary>
    /// Returns the same constant for every sensor type.
    /// </summary>
    public int GetFrequency()
    {
        return 300000;
    }

    /// <summary>
    /// The packet size is reported as unavailable: -1 and false.
    /// </summary>
    public bool TryGetPacketSize(out int size)
    {
        size = -1;
        return false;
    }

    public bool IsInPacketMode()
    {
        return false;
    }

    /// <summary>
    /// This and the two oscilloscope queries below return false, meaning the output value is only a
    /// default and should not be used.
    /// </summary>
    public bool TryGetSoundSensorMode(out bool oscilloscopeModeEnabled)
    {
        oscilloscopeModeEnabled = false;
        return false;
    }

    public bool TryGetOscilloscopeSignalMode(int channel, out bool ac)
    {
        ac = false;
        return false;
    }

    public bool TryGetOscilloscopeSyncMode(out OscilloscopeSyncMode mode)
    {
        mode = OscilloscopeSyncMode.FirstChannel;
        return false;
    }

    public ChannelInfo[] GetVirtualChannels()
    {
        return Array.Empty<ChannelInfo>();
    }

    /// <summary>
    /// Compares each lowercased enum name with the input exactly, so the input must already be
    /// lowercase: "ph" gives Ph, but "Ph" throws.
    /// </summary>
    public static SensorType ConvertStringToType(string _type)
    {
        foreach (SensorType type in Enum.GetValues(typeof(SensorType)))
        {
            if (type.ToString().ToLower() == _type)
            {
                return type;
            }
        }

        throw new Exception("unknown sensor: " + _type);
    }

    /// <summary>
    /// Subtracts the stored previous reading. The assignment changes only the local parameter;
    /// overrides can compute the queued value differently.
    /// </summary>
    protected virtual double GetFluxionValue(double value)
    {
        return value -= CurrentValue;
    }

    protected virtual void SetNewProcessedAndRawValues(List<float> values)
    {
        // Only the first element is used; an empty list makes this indexer throw.
        var processedValue = values[0];

        // This has to run before currentValue is updated, because GetFluxionValue subtracts the
        // previous reading.
        SetAdditionalValues(processedValue);

        currentValue = processedValue;
        
        var data = SensorData.GetSpecificData<NauraSensorData>();
        
        SendValuesToController(values, data.id, data.hardwarePort, false);
    }

    /// <summary>
    /// hasDifferentValues is not used here. The same values list is handed on, and packet mode is
    /// always false.
    /// </summary>
    protected virtual void SendValuesToController(List<float> values, string id, int hardwarePort, bool hasDifferentValues)
    {
        SensorsController.ManagedInstance.SensorValueUpdate(new SensorOutputData(currentValue, values,
            id, hardwarePort, IsInPacketMode()));
    }
}
