/// <summary>
/// Sensor kinds, with Undefined as the last value.
/// </summary>
public enum SensorType
{
    Temperature,
    Light,
    Sound,
    Magnet,
    Electricity,
    Ph,
    Pulse,
    Power,
    Humidity,
    ElectroConductivity,
    Oxygen,
    CarbonDioxide,
    IonizingRadiation,
    Undefined
}
