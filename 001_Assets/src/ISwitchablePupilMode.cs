/// <summary>
/// Switches an object into pupil mode and configures its pupil mode watermarks.
/// </summary>
public interface ISwitchablePupilMode
{
    void SetPupilMode();
    void ConfigurePupilModeWatermarks();
}
