/*
 * A main-menu variant that reapplies language-dependent parts when the language changes: the
 * background sprite and the version text. It also stops any current speech.
 */
using UnityEngine;
using UnityEngine.UI;

public class NaurashaMainControlWithLangSwitch: NaurashaMainControl
{
    public static new NaurashaMainControlWithLangSwitch instance => MainControl.mainControl as NaurashaMainControlWithLangSwitch;

    [SerializeField] protected Image backgroundImage;
    
    private const string PREFIX = "TranslateTextures/BgMain";
    
    public static void ApplyReceivedLanguage()
    {
        // Does nothing when no main control is registered yet.
        if (MainControl.mainControl != null) instance.OnLanguageChanged();
    }

    protected virtual void OnLanguageChanged()
    {
        SetMainMenuBackground();
        UpdateAppVersionText();
        SpeechCashe.speechCashe.Stop();
    }
    
    protected void SetMainMenuBackground()
    {
        Language language = SettingsController.GameSettings._language;
        int languageIndex = (int)language;
        // Languages with enum values 0–2, 8 and 9 keep their own background; every other language
        // falls back to English. The sprite is loaded from PREFIX plus the enum name, for example
        // "TranslateTextures/BgMainEnglish".
        if (languageIndex > 2 && languageIndex != 8 && languageIndex != 9)
            language = Language.English;
        backgroundImage.sprite = Resources.Load<Sprite>
            (PREFIX + language.ToString());
    }
}
