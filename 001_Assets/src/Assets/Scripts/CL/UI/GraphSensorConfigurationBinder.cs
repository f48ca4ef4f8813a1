/*
 * Binds GraphComponents to GraphSensorView through the generic Binder base only.
 */
namespace Assets.Scripts.CL.UI
{
    public class GraphSensorConfigurationBinder : Binder<GraphComponents, GraphSensorView>
    {
    }
}
