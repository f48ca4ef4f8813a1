/*
 * At Start, sets the SpriteRenderer's sprite to spriteRu for Russian and to spriteEn for any other
 * language.
 */
using UnityEngine;

public class TranslateSpriteRenderer : MonoBehaviour
{
    public Sprite spriteRu;
    public Sprite spriteEn;

    void Start()
    {
        Translate();
    }

    void Translate()
    {
        if (LanguageControl.languagecontrol.Language == Language.Russian)
        {
            GetComponent<SpriteRenderer>().sprite = spriteRu;
        }
        else
            GetComponent<SpriteRenderer>().sprite = spriteEn;
    }
}
