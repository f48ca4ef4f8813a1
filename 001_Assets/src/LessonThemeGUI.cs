/*
 * Drives one theme cell. SetData takes a LessonThemeGUIData, shows the image and tooltip for its
 * Theme string, and shows either the remove or the add button according to its Option. The button
 * handlers play a click sound, then ask the lessons controller to remove or add that theme in the
 * user themes. Adding first passes the theme to ThemeViewController.
 */
using System;
using UnityEngine;
using Scripts.CL.UI;

public class LessonThemeGUI : DataBinded
{
    [Serializable]
    public class LessonThemeGUIData
    {
        [SerializeField]
        private string theme;
        [SerializeField] 
        private OptionsThemeGUI option;

        public string Theme => theme;

        public OptionsThemeGUI Option => option;

        public LessonThemeGUIData(string theme, OptionsThemeGUI option)
        {
            this.theme = theme;
            this.option = option;
        }
    }

    /// <summary>
    /// Removable shows only the remove button and Added shows only the add button.
    /// </summary>
    public enum OptionsThemeGUI
    {
        Removable,
        Added
    } 
    
    [SerializeField] 
    private DeckImage themeImage;

    [SerializeField] 
    private GameObject removeButton;

    [SerializeField] 
    private GameObject addButton;

    [SerializeField] 
    private DeckToolTipHolder toolTip;
    public LessonThemeGUIData GuiData { get; private set; }

    public override void SetData(object data)
    {
        // The `as` cast gives null for any other type. base.SetData still receives the raw object
        // before the early return, so null or foreign data leaves the image, buttons and tooltip
        // unchanged.
        GuiData = data as LessonThemeGUIData;
        base.SetData(data);
        if (GuiData == null) return;
        SetThemeImage();
        SetButtonsStates();
        SetToolTipText();
    }

    private void SetThemeImage() =>
        themeImage.SetImage(GuiData.Theme);

    private void SetToolTipText() =>
        toolTip.SetDeckNameToToolTip(GuiData.Theme);

    private void SetButtonsStates()
    {
        removeButton.SetActive(GuiData.Option == OptionsThemeGUI.Removable);
        addButton.SetActive(GuiData.Option == OptionsThemeGUI.Added);
    }

    /// <summary>
    /// Reads GuiData.Theme, so SetData must already have received a LessonThemeGUIData.
    /// </summary>
    public void RemoveTheme()
    {
        CardsAppSchoolController.Instance.ClickSound();
        CardsAppLessonsController.Instance.RemoveThemeFromUserThemes(GuiData.Theme);
    }

    public void AddTheme()
    {
        CardsAppSchoolController.Instance.ClickSound();
        ThemeViewController.Instance.NorlalinSayTheme(GuiData.Theme);
        CardsAppLessonsController.Instance.AddThemeToUserThemes(GuiData.Theme);
    }
}
