/*
 * Integer version of the property input field. It limits typing to integers and strips leading
 * fill characters whenever editing ends. Text counts as valid only when it parses and lies within
 * minValue..maxValue; otherwise the base class resets it to minValue. An optional tooltip joins
 * localized hints with maxValue substituted into them.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Scripts.CL.UI;

public class IntPropertyInputField : PropertyInputField<int>
{
    [SerializeField]
    private char charForTrimStart = '0';
    [SerializeField]
    private int minValue;
    [SerializeField]
    private int maxValue;
    [SerializeField]
    private DelegateToolTipHolder delegateToolTip;
    [SerializeField]
    private string[] additionalInfoForToolTip = new string[] { };

    [SerializeField]
    private string maxNumberArgumentParser = "<number>";

    protected override void Initialize()
    {
        base.Initialize();

        SetUpToolTip();

        inputField.contentType = TMP_InputField.ContentType.IntegerNumber;
    }

    protected virtual void SetUpToolTip()
    {
        if (delegateToolTip == null || additionalInfoForToolTip.Length == 0)
        {
            return;
        }

        string prefix = "";

        // Each key is localized and its placeholder is replaced by maxValue, e.g. with maxValue 50
        // the text "Up to <number>" becomes "Up to 50". The pieces are then joined with ". ".
        var result = additionalInfoForToolTip.Select(info => new { info, translated = info.GetLocalization() }).
            Select(a => new { a, parsed = a.translated.Replace(maxNumberArgumentParser, maxValue.ToString()) }).
            Select(a => a.parsed);

        prefix += result.Aggregate((sequence, element) => sequence + ". " + element);

        // The text is built once here, so a later SetRange does not change the tooltip.
        delegateToolTip.LinkToolTip(() => prefix);
    }

    public void SetRange(int min, int max)
    {
        minValue = min;
        maxValue = max;
        // Revalidates the current text against the new range and resets it to minValue if it falls
        // outside.
        HandleValueChanged();
    }

    protected override void HandleValueChanged()
    {
        // Leading zeros are removed before validation, e.g. "007" becomes "7". "000" becomes
        // empty, fails to parse and is reset to the default.
        inputField.text = inputField.text.TrimStart(charForTrimStart);
        inputField.caretPosition = 0;
        base.HandleValueChanged();
    }

    public override void SetDefaultValue()
    {
        SetValue(minValue.ToString());
    }

    public override int GetValue()
    {
        return int.Parse(inputField.text);
    }

    public override bool IsValidData()
    {
        int value;
        return int.TryParse(inputField.text, out value) && value.IsWithinRange(minValue, maxValue);
    }

    public override int ConvertToValidData()
    {
        return Mathf.Clamp(GetValue(), minValue, maxValue);
    }
}
