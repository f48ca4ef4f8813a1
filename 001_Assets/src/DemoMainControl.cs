/*
 * Demo main control: after the base start-up it registers itself as the shared main control, wires
 * only the base buttons and hides two buttons on authorization.
 */
using UnityEngine;
using UnityEngine.UI;

public class DemoMainControl : SchoolSimulateMainControl
{
    /// <summary>
    /// Null unless the shared main control is this type.
    /// </summary>
    public static DemoMainControl instance { get { return MainControl.maincontrol as DemoMainControl; } }
    protected override void Start()
    {
        base.Start();
        MainControl.maincontrol = this;
    }
    protected override void InitButtons()
    {
        InitBaseButtons();
    }

    public override void OnAuthorize()
    {
        schoolDataBtn.gameObject.SetActive(false);
        teachersAuthBtn.gameObject.SetActive(false);
    }
}
