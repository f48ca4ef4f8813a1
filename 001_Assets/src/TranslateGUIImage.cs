/*
 * Picks the Image sprite once at Start from the current LanguageControl language.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Скрипт на локализацию спрайтов интерфейса
/// </summary>
public class TranslateGUIImage : MonoBehaviour
{
    /// <summary>
    /// spriteEn is the fallback for every missing or unlisted language.
    /// </summary>
    public Sprite spriteRu;
    public Sprite spriteEn;
    public Sprite spriteFr;
    public Sprite spriteArm;
    public Sprite sprireKazakh;

    //переводи спрайт контейнеру
    void Translate()
    {
        // Russian uses spriteRu even if it is unassigned; French, Armenian and Kazakh use their
        // sprite only when it is assigned, and every other case falls back to spriteEn.
        if (LanguageControl.languagecontrol.Language == Language.Russian)
        {
            GetComponent<Image>().sprite = spriteRu;
        }
        else if (LanguageControl.languagecontrol.Language == Language.French && spriteFr != null)
        {
            GetComponent<Image>().sprite = spriteFr;
        }
        else if (LanguageControl.languagecontrol.Language == Language.Armenian && spriteArm != null)
        {
            GetComponent<Image>().sprite = spriteArm;
        }
        else if (LanguageControl.languagecontrol.Language == Language.Kazakh && sprireKazakh != null)
        {
            GetComponent<Image>().sprite = sprireKazakh;
        }
        else
            GetComponent<Image>().sprite = spriteEn;
    }

    void Start()
    {
        Translate();
    }
}
