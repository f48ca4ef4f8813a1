/*
 * Master-side main control for the Japan school scene. It registers itself as the shared
 * MainControl after base setup. On a language change it updates the language selector toggles from
 * the saved setting.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class JapanSchoolMasterMainControl : JapanSchoolMainControl
{

    public static JapanSchoolMainControl instance
    {
        get { return MainControl.maincontrol as JapanSchoolMasterMainControl; }
    }



    protected override void Start()
    {
        base.Start();
        MainControl.maincontrol = this;
    }

    protected override void OnLanguageChanged()
    {
        base.OnLanguageChanged();
        SelectLanguageController.Instance.SetLanguageAndUpdateToggles(SettingsController.GameSettings._language);
    }

}
