/// <summary>
/// On click, this logs an Out event with the controller's current theme before selecting, so the
/// event carries the theme from before the new selection. When the deck image loads no sprite, the
/// controller's default image is applied.
/// </summary>
public class CardsAppSchoolNestedDeckSelector : CardsAppSchoolDeckSelector
{
    public override void OnClick()
    {
        EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, "Theme_" + ThemeViewSchoolController.Instance.CurrentTheme);
        base.OnClick();
    }

    protected override void SetDeckImage(string theme)
    {
        deckImage.SetImage(theme, ((sprite, spriteId) =>
        {
            if (sprite == null)
                ThemeViewSchoolController.Instance.SetDefaultDeckImage(deckImage);
        }));
    }
}
