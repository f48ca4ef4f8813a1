/*
 * Binds CardComponents to SensorCardSensorView through the generic Binder base only.
 */
namespace Assets.Scripts.CL.UI
{
    public class SensorCardSensorConfigurationBinder : Binder<CardComponents, SensorCardSensorView>
    {
    }
}
