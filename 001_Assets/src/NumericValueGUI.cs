using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Class representing the graphical user interface for a <see cref="NumericValue"/> object.
/// </summary>
public class NumericValueGUI : CodeLineGUI
{

    /// <summary>
    /// String representing an empty value
    /// </summary>
    const string EMPTY = "...";

    /// <summary>
    /// This method is called when the user interacts with the input field to change the value of the Numeric Value.
    /// </summary>
    public virtual void OnUserInput()
    {
        //If the text field is empty, set it to "0".
        if (_inputField.text.Length == 0) _inputField.text = "0";
        //Remove the "-" character from the beginning of the text if present.
        if (_inputField.text[0] == '-') _inputField.text = _inputField.text.Remove(0,1);
        //If only the "-" character was entered, set the text to "0".
        if (_inputField.text.Length == 0) _inputField.text = "0";
        //Limits the value of the text to 999.
        if (_inputField.text.Length > 3) _inputField.text = "999";
        //Convert the text to an integer and set it as the value of the NumericValue object.
        (_data.owner as NumericValue).IntValue = Convert.ToInt32(_inputField.text);
    }

    /// <summary>
    /// Sets data to this view
    /// </summary>
    /// <param name="data"></param>
    public override void SetData(object data)
    {
        // The base view is also set up when the cast gives null, and then the method returns
        // early.
        _data = data as Method.Data;
        base.SetData(data);
        if (_data == null)
        {
            return;
        }
        classImage.sprite = _data.classSprite;
        methodImage.sprite = _data.sprite;
        _text.text = EMPTY;
        _data.view = this;
        var numValue = _data.owner as NumericValue;
        // A NaN value shows the default value; data that is not a NumericValue shows 0.
        _inputField.text = numValue == null ? 0.ToString() :
             (float.IsNaN(numValue.Value)
                ? numValue.DefaultValue
                : numValue.Value).ToString();
    }

}
