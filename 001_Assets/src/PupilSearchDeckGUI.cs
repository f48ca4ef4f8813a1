/*
 * Hides the window for null data; otherwise shows it and sets the theme image.
 */
using UnityEngine;

public class PupilSearchDeckGUI : SearchDeckGUI
{
    public override void SetData(System.Object data)
    {
        guiData = data as SearchDeckGUI.SearchDeckGUIData;
        ShowDataWindow(data != null);
        if (data == null)
            return;
        SetThemeImage();
    }
}
