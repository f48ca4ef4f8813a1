/*
 * Extends VersionObject so the object is also shown only while the current language is not in
 * disableWhenLanguageIsActive. Awake replaces the base Awake and subscribes to two language
 * events, Start applies the initial state, and OnDestroy unsubscribes so a destroyed object is not
 * called back.
 */
using UnityEngine;

using System.Linq;
using Assets.Scripts.Naurasha;

public class VersionObjectForActiveLanguage : VersionObject
{
    [SerializeField]
    protected Language[] disableWhenLanguageIsActive;

    protected override void Awake()
    {
        SelectLanguageController.LanguageChanged += SetActiveBasedOnVersion;
        LanguageControl.LanguageSet += OnLanguageSet;
    }

    void Start()
    {
        SetActiveBasedOnVersion();
    }
    void OnDestroy()
    {
        SelectLanguageController.LanguageChanged -= SetActiveBasedOnVersion;
        LanguageControl.LanguageSet -= OnLanguageSet;
    }

    public override bool IsSameVersion(Version _version, Platform _platform, Build _build, Sync _sync, SensorStateName sensor)
    {
        bool isSameVersion = base.IsSameVersion(_version, _platform, _build, _sync, sensor);
        // A null or empty array never disables the object.
        bool isLanguageActive = (disableWhenLanguageIsActive != null)
            && disableWhenLanguageIsActive.Length > 0
            && disableWhenLanguageIsActive.Contains(LanguageControl.languagecontrol.Language);
        return isSameVersion && !isLanguageActive;
    }

    void OnLanguageSet(Language languageSet)
    {
        bool isLanguageActive = (disableWhenLanguageIsActive != null)
            && disableWhenLanguageIsActive.Length > 0
            && disableWhenLanguageIsActive.Contains(languageSet); ;
        // Tests the language passed with the event, and calls base.IsSameVersion directly so the
        // stored LanguageControl language is not consulted here.
        SetActive(
            !isLanguageActive && base.IsSameVersion(VersionController.Instance.Version,
            VersionController.Instance.Platform,
            VersionController.Instance.Build,
            VersionController.Instance.Sync,
            VersionController.Instance.BaseSensorState
            )
        );
    }
}
