/*
 * Variant of the school main menu that shows an authorize button until tokens are available, then
 * swaps it for the catalog, school data and teachers buttons. Its InitButtons override, reached
 * from InitSchoolButtons during Start, wires the authorize button and calls InitBaseButtons
 * instead of the base InitButtons.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Assets.Scripts.Naurasha;

public class SchoolSimulateMainControl : SchoolMainControl
{
    [SerializeField] protected Button authorizeBtn;
    
    public static new SchoolSimulateMainControl instance => maincontrol as SchoolSimulateMainControl;

    protected override void Start()
    {
        base.Start();
        maincontrol = this;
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
        var tokensAvailable = Statistics.statistics.TokensAvailable;

        authorizeBtn.gameObject.SetActive(!tokensAvailable);
        catalogBtn.gameObject.SetActive(tokensAvailable);
        schoolDataBtn.gameObject.SetActive(tokensAvailable);
        teachersAuthBtn.gameObject.SetActive(tokensAvailable);
       
        // The MasterSettings panel appears only on a master build once tokens exist.
        MasterSettings.Instance.ShowPanel(VersionController.Instance.IsMasterNaurasha && tokensAvailable);
    }
}
