/*
 * Holds one sensor's description: a primary type, a list of channel types, a name and an untyped
 * settings object. Instances are made only by CreateDefault, which sets the type with an empty
 * name and list. InitializeData then fills in the name, the channel list and the settings. The
 * static members map each SensorType to a fixed code string and back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class SensorData
{
    /// <summary>
    /// Тип сенсора
    /// </summary>
    public List<SensorType> sensorTypes;
    /// <summary>
    /// Set only by the constructor, so InitializeData never changes it, even when the channel list
    /// it receives differs.
    /// </summary>
    public SensorType sensorType;

    /// <summary>
    /// Наименование сенсора 
    /// </summary>
    public string sensorName;

    /// <summary>
    /// специфичные данные сенсора (тонкие настройки)
    /// </summary>
    public object specificData;

    /// <summary>
    /// Получить специфичные для типа сенсора инфо
    /// </summary>
    public T GetSpecificData<T>() where T : class  => specificData as T;

    /// <summary>
    /// Проверка многоканальности
    /// </summary>
    public bool IsMulti => sensorTypes.Count > 1;

    /// <summary>
    /// GetDrasavoSensorName returns this field for Sound, so assigning a new value also changes
    /// which name GetSensorType matches to Sound.
    /// </summary>
    public static string CODE_SOUND = "M501";
    public static string CODE_OSCILLOSCOPE = "B202";
    
    /// <summary>
    /// Private, so CreateDefault is the only way to build an instance.
    /// </summary>
    private SensorData(SensorType sensorType)
    {
        this.sensorType = sensorType;
        this.sensorTypes = new List<SensorType>();
        sensorName = string.Empty;
    }

    public void InitializeData<T>(string sensorName, List<SensorType> sensorTypes, T specificSensorData)
    {
        this.sensorName = sensorName;
        // Copies the caller's list, so later edits to that list do not change IsMulti; a null list
        // throws here.
        this.sensorTypes = new List<SensorType>(sensorTypes);
        this.specificData = specificSensorData;
    }

    /// <summary>
    /// Создание установленного по умолчанию
    /// </summary>
    /// <returns></returns>
    public static SensorData CreateDefault(SensorType sensorType) => new SensorData(sensorType);

    /// <summary>
    /// Any type without its own case, including Undefined, maps to "Test".
    /// </summary>
    private static string GetDrasavoSensorName(SensorType type)
    {
        switch (type)
        {
            case SensorType.Temperature:
                return "T101";
            case SensorType.Light:
                return "C311";
            case SensorType.Sound:
                return SensorData.CODE_SOUND;
            case SensorType.Magnet:
                return "K301";
            case SensorType.Electricity:
                return "B412";
            case SensorType.Ph:
                return "X101";
            case SensorType.Pulse:
                return "M401";
            case SensorType.Power:
                return "P201";
            case SensorType.Humidity:
                return "K202";
            case SensorType.ElectroConductivity:
                return "X202";
            case SensorType.Oxygen:
                return "X301";
            case SensorType.CarbonDioxide:
                return "X313";
            case SensorType.IonizingRadiation:
                return "С901";
            default:
                return "Test";
        }
    }

    /// <summary>
    /// Tries every enum value in enum order and returns the first one whose code equals the name.
    /// For example, "K301" gives Magnet and an unknown name gives Undefined. Because all unlisted
    /// types share "Test", the name "Test" returns the first of them in enum order.
    /// </summary>
    public static SensorType GetSensorType(string name)
    {
        foreach (SensorType type in Enum.GetValues(typeof(SensorType)))
        {
            if (GetDrasavoSensorName(type) == name)
            {
                return type;
            }
        }

        return SensorType.Undefined;
    }
}
