/// <summary>
/// The teacher's settings outside a lab: once saved, the settings windows close.
/// </summary>
public class MasterSettingsOutsideLab : MasterSettings, IMasterSettingsLocationBehaviour
{
    public virtual void OnSettingsSaved()
    {
        ShowWindows(false);
    }
}
