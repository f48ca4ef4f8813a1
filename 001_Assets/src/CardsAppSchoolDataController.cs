/*
 * Holds back the exit button on the school data screen until the fetched data is valid or there is
 * no internet, and sets the disabled text of the save button's tooltip. After the base authorized
 * fetch raises onSchoolDataGeted, HandleGetSchoolData checks connectivity and sets
 * exitIsAvailable. Close does nothing while that flag is false.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class CardsAppSchoolDataController : SchoolDataController
{
    [Header("CardsAppSchool saveButton toolTip")]
    [SerializeField] private IncapsulateToolTipHolder saveButtonToolTip;

    [SerializeField] private Button exitButton;
    private bool exitIsAvailable;

    const string SAVE_TOOLTIP_NOT_VALID = "interface_label_573";
    const string SAVE_TOOLTIP_NOT_HAS_CHANGES = "interface_label_503";

    /// <summary>
    /// Uses the not-valid label when any field is invalid and the no-changes label otherwise,
    /// localized again on every read.
    /// </summary>
    private string DisableSaveText => (HasNotValidField ? SAVE_TOOLTIP_NOT_VALID  : SAVE_TOOLTIP_NOT_HAS_CHANGES).GetLocalization();

    public override void Close()
    {
        if (!exitIsAvailable)
        {
            return;
        }
        base.Close();
    }

    protected override IEnumerator GetSchoolDataAfterAutorize()
    {
        // Subscribed before the base fetch runs, so the handler is already attached when
        // onSchoolDataGeted fires.
        onSchoolDataGeted += HandleGetSchoolData;
        yield return base.GetSchoolDataAfterAutorize();
        SetSaveToolTipText();
    }

    void HandleGetSchoolData()
    {
        InternetChecker.CheckInternetWithCallback((hasConnect) =>
        {
            if (!hasConnect || !HasNotValidField)
            {
                exitIsAvailable = true;
                exitButton.gameObject.SetActive(exitIsAvailable);
            }
            else
            {
                exitIsAvailable = false;
                exitButton.gameObject.SetActive(exitIsAvailable);
                // Online with invalid data, a click on save only shows the exit button.
                // exitIsAvailable stays false, so Close still returns early.
                saveButton.onClick.AddListener(() => exitButton.gameObject.SetActive(true));
            }
        }, null);
    }

    private void SetSaveToolTipText()
    {
        // Passes a lambda instead of a string, so the tooltip gets the current label each time it
        // asks.
        saveButtonToolTip.SetDisableText(() => DisableSaveText);
    }
}
