/*
 * Binds SensorTableBlock to its SensorTableBlockView through the generic Binder.
 */
namespace Assets.Scripts.CL.UI
{
    public class SensorTableBlockBinder : Binder<SensorTableBlock, SensorTableBlockView> { }
}
