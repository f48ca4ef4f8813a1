/*
 * Keeps a numeric value's FloatValue within 0–999, normalising the text on Start and on each edit.
 * For example, "-7.5" gives 7.5, "abc" gives 0, and "1500" gives 999.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FloatValueGUI : NumericValueGUI
{
    void Start()
    {
        OnUserInput();
    }

    public override void OnUserInput()
    {
        if (_inputField.text.Length > 0 && _inputField.text[0] == '-')
            _inputField.text = _inputField.text.Remove(0, 1);

        float parsed;
        if (_inputField.text.Length == 0 || !float.TryParse(_inputField.text, out parsed) || parsed < 0) _inputField.text = "0";
        if (Convert.ToSingle(_inputField.text) > 999f) _inputField.text = "999";

        (_data.owner as NumericValue).FloatValue = Convert.ToSingle(_inputField.text);
    }
}
