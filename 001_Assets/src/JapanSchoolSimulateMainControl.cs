/*
 * Main control for the simulated school scene. Start does not call the base Start; it runs the
 * main-control initialization, registers as the shared main control, may open the tutor window and
 * schedules the intro for authorized users. An authorize button opens sign-up and stays visible
 * while tokens are not available.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class JapanSchoolSimulateMainControl : JapanSchoolMainControl
{
    [SerializeField] protected Button authorizeBtn;

    public static JapanSchoolSimulateMainControl instance { get { return MainControl.maincontrol as JapanSchoolSimulateMainControl; } }
    protected override void Start()
    {
        InitializationMainControl();
        MainControl.maincontrol = this;
        if(VersionController.Instance.HasTutorOrLanguageUI)
            ChangeStateTutorWindow();
        // PlayIntro runs half a second later through Invoke, and only if the user is authorized at
        // start-up.
        if (Statistics.statistics.IsAuthorized)
            Invoke(nameof(PlayIntro), 0.5f);
        // Drops this key from the idle speeches for this scene.
        idleSpeeches.Remove("interface_15");
        // Sets the authorize button from the current token state before any later authorization
        // event.
        OnAuthorize();
    }
    protected override void InitButtons()
    {
        InitSimulateButtons();
        InitBaseButtons();
    }
    private void InitSimulateButtons()
    {
        authorizeBtn.onClick.AddListener(ShowAuthorizeWindow);
    }
    public void ShowAuthorizeWindow()
    {
        Statistics.SignUp.Show(true, "");
    }
    public override void OnAuthorize()
    {
        authorizeBtn.gameObject.SetActive(!Statistics.statistics.TokensAvailable);
    }
}
