using System;
using UnityEngine;
using UnityEngine.UI;

public class BuildableCaptionTranslate : CaptionTranslate
{
    /// Если есть несколько компонентов CaptionTranslate on object
    /// или подобные ему, и ставим между ними зависимость, то
    /// выполняем иначе - callback( МОЖНО ПЕРЕНЕСТИ В CaptionTRanslate)
    private Func<string, string> updateTextMethod;    
    [SerializeField]
    private Text textField;

    /// <summary>
    /// Keeps a method set before Awake; otherwise the default ignores its argument and re-reads
    /// dictionaryIndex.
    /// </summary>
    protected override void Awake()
    {
        if (updateTextMethod == null)
        {
            // The base Awake is not called, so the Text and TMP_Text lookups in CaptionTranslate
            // are skipped here.
            updateTextMethod = (_) => LanguageControl.languagecontrol.GetbyIndex(dictionaryIndex);
        }
    }
    public void SetUpdateTextMethod(Func<string, string> newMethod)
    {
        updateTextMethod = newMethod;
        UpdateText();
    }

    public override void UpdateText()
    {        
        // The callback receives the localised string for dictionaryIndex and its result replaces
        // the text.
        textField.text = updateTextMethod.Invoke(LanguageControl.languagecontrol.GetbyIndex(dictionaryIndex));
    }
}
