/*
 * License dialog for the robot game. It registers itself as the shared LicenseAgreement instance
 * and marks itself for showing once game settings report that the license is not yet accepted.
 * After statistics initialise, it waits until the user is not authorised or MainControl is absent.
 * It then runs the base start sequence and shows the dialog if acceptance is still missing.
 * Confirming requires the toggle; without it a red message appears.
 */
using System.Collections;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class RobotLicenseAgreement : LicenseAgreement
{
    /// <summary>
    /// Null when the shared instance is not a RobotLicenseAgreement.
    /// </summary>
    public static new RobotLicenseAgreement Instance => LicenseAgreement.Instance as RobotLicenseAgreement;

    private void Start()
    {
        Statistics.statistics.DoWhenInstanceInit(() =>
        {
            StartCoroutine(Starter());
        });
    }

    /// <summary>
    /// Replaces the base Awake without calling it, so registration happens here.
    /// </summary>
    protected override void Awake()
    {
        LicenseAgreement.Instance = this;

        DoWhenGameSettingsInit(() =>
        {
            showed = !PlayerSettings.GetLicenseAgreementAccepted();
        });
    }
    
    
    
    protected override IEnumerator Starter()
    {
        yield return new CustomWaitForBoolean(() => !Statistics.statistics.IsAuthorized || MainControl.maincontrol == null);
        
        yield return StartCoroutine(base.Starter());

        if (!PlayerSettings.GetLicenseAgreementAccepted())
        {
            Show();
        }


    }

    const string NEED_ACCEPT = "authorization_label_72";
    
    /// <summary>
    /// An open sign-up window is closed first so the two windows are not shown together.
    /// </summary>
    public override void Show()
    {
        if (SignUpWithKeyOnly.Instance.AuthWindowsActive)
        {
            SignUpWithKeyOnly.Instance.Show(false);
        }
        
        base.Show();
    }

    /// <summary>
    /// Only a checked toggle reaches base.Ok; otherwise the NEED_ACCEPT message key is shown and
    /// the dialog stays open.
    /// </summary>
    public override void Ok()
    {
        if (_toggle.isOn)
        {
            base.Ok();
            return;
        }
        
        LoadingProgress.instance.RedProgramMessageShow(NEED_ACCEPT);
    }

    /// <summary>
    /// Green when the toggle is on, gray when off, for both the normal and pressed states.
    /// </summary>
    public void ChangeOkButtonByToggle()
    {
        var buttonColors = okButton.colors;
        buttonColors.normalColor = _toggle.isOn ? Color.green : Color.gray;
        buttonColors.pressedColor = _toggle.isOn ? Color.green : Color.gray;
        okButton.colors = buttonColors;
    }
}
