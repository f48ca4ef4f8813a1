/// <summary>
/// A click plays the sound and adds this theme to the test search.
/// </summary>
public class TestsSearchThemeGUI : LessonSearchThemeGUI
{
    public override void OnClick()
    {
        ContentController.Instance.ClickSound();
        CardsAppSchoolTestController.Instance.AddThemeToSearch(ThemeName, theme.Sprite);
    }
}
