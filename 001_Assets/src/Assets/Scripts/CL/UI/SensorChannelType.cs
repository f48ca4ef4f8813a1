/*
 * Sensor channel layout: single, multiple, or with virtual channels.
 */
namespace Assets.Scripts.CL.UI
{
    public enum SensorChannelType
    {
        Single,
        Multi,
        WithVirtualChannels
    }
}
