/*
 * Minimal line view that binds only the label text; unlike the base, it dereferences the data
 * without a null check.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmptyGUI : CodeLineGUI
{
    public override void SetData(object data)
    {
        _data = data as Method.Data;
        _text.text = _data.label;
        _data.view = this;
    }
}
