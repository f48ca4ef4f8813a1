/*
 * Typed widget components for the measurement-control block; nothing is added to the base.
 */
namespace Assets.Scripts.CL
{
    public class MeasurementControlComponents : WidgetComponentsTyped<MeasurementControlBlock>
    {
        
    }
}
