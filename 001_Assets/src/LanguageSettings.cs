using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The language window of an edition: the edition gives the picture folders of its languages and
/// the animator flag that shows the window; toggle pictures and icons are loaded from the folder of
/// the language.
/// </summary>
public abstract class LanguageSettings : MonoBehaviour
{
    public static LanguageSettings languageSettings;

    private const string LANGUAGE_PICTURES = "image/languages";

    [SerializeField] protected GameObject languageWindow;
    [SerializeField] protected Animator languageWindowAnimator;
    [SerializeField] protected Image[] languageToggleImages = new Image[0];

    protected abstract string EnglishPicFolder { get; }
    protected abstract string FrenchPicFolder { get; }
    protected abstract int SecretLanguageFlag { get; }

    public void OpenLanguageWindow()
    {
        SetLanguageWindow(true);
    }

    public void CloseLanguageWindow()
    {
        SetLanguageWindow(false);
    }

    private void SetLanguageWindow(bool state)
    {
        languageWindow.SetActive(state);
        if (languageWindowAnimator != null)
        {
            languageWindowAnimator.SetBool(SecretLanguageFlag, state);
        }
    }

    /// <summary>
    /// Resources folder of the language's pictures; languages without their own folder use the
    /// English one.
    /// </summary>
    public string PathIconImages(Language language)
    {
        return LANGUAGE_PICTURES + (language == Language.French ? FrenchPicFolder : EnglishPicFolder);
    }

    /// <summary>
    /// Each toggle picture is replaced by the picture of the same name in the language's folder.
    /// </summary>
    public void ChangeImageForLanguageToggles(Language language)
    {
        foreach (var image in languageToggleImages)
        {
            var sprite = Resources.Load<Sprite>(PathIconImages(language) + "/" + image.name);
            if (sprite != null)
            {
                image.sprite = sprite;
            }
        }
    }
}
