/*
 * Binds SensorTableComponents to its SensorTableSensorView through the generic Binder.
 */
namespace Assets.Scripts.CL.UI
{
    public class SensorTableSensorConfigurationBinder : Binder<SensorTableComponents, SensorTableSensorView> { }
}
