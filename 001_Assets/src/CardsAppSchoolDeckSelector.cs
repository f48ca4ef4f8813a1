/*
 * Shows one theme deck from a string. Null or empty data hides the window and stops; otherwise the
 * image and theme are set, and the blocker decides whether the rename tooltip is enabled. A click
 * plays a sound and passes the theme and deck sprite to the school theme controller.
 */
using UnityEngine;
using UnityEngine.UI;
using Scripts.CL.UI;

public class CardsAppSchoolDeckSelector : CardsAppDeckSelector
{
    [SerializeField] protected DeckToolTipHolder toolTip;
    [SerializeField] protected BlockerDeck blockerDeck;

    public override bool IsLocked { get; set; } = false;

    public override void SetData(object data)
    {
        if (!TrySetDataBase(data))
            return;

        // A true result from TryBlock disables the tooltip and skips setting a name on it.
        var ableToRename = !blockerDeck.TryBlock(Theme);
        toolTip.enabled = ableToRename;
        if(ableToRename)
            toolTip.SetDeckNameToToolTip(Theme);
    }

    public override void OnClick()
    {
        AudioManager.ClickSound();
        ThemeViewSchoolController.Instance.SelectTheme(Theme, deckImage.Sprite);
    }

    public override void SetUpLock() { }

    protected bool TrySetDataBase(object data)
    {
        string theme = data as string;
        bool hasData = !string.IsNullOrEmpty(theme);
        window.SetActive(hasData);
        if(!hasData)
            return false;

        SetDeckImage(theme);
        SetTheme(theme);
        norlalinSayThemeNameBlocked = false;
        return true;
    }

    protected override void Start(){}
    protected override void OnDisable(){ }
}
