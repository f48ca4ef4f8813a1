/// <summary>
/// Named sensor states, as passed to SetStateAndRunSensors: demo, per-platform simulations and
/// hardware sensors, a parallel state, and Any.
/// </summary>
public enum SensorStateName
{
    Demo,
    DrasavoWinSchoolSimulation,
    DrasavoAndroidSchoolSimulation,
    DrasavoWinHomeSimulation,
    DrasavoAndroidHomeSimulation,
    DrasavoWinSensor,
    DrasavoAndroidSensor,
    DrasavoHomeWinSensor,
    DrasavoHomeAndroidSensor,
    DrasavoLinuxSensor,
    GarvoTroSensor,
    DrasavoWinParallelSensorState,
    Any
}
