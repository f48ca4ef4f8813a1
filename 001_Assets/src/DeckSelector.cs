/*
 * Drives one deck tile bound to a theme tag. SetData takes the tag and fills the images, the
 * loading indicator and the unlistened-card counter. Clicking the tile makes it the static
 * Selected deck and tells the card views to switch theme. The gold frame appears once the theme is
 * among the saved completed tags, and its particles play only when the frame turns on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Naurasha;
using UnityEngine;

public class DeckSelector : DataBinded
{
    [SerializeField] protected GameObject mark;
    [SerializeField] protected DeckImage deckImage;
    [SerializeField] protected DeckImage shadowDeckImage;
    [SerializeField] protected GameObject counterCard;
    [SerializeField] protected GameObject newCardsMarker;
    [SerializeField] protected GameObject loading;
    [SerializeField] protected GameObject goldFrame;
    [SerializeField] protected UnityEngine.UI.Text quantity;
    [SerializeField] protected List<ParticlesController> goldFrameEffects;

    private int currentQuantity;
    public string Theme { get; protected set; }
    /// <summary>
    /// Shared across all decks and reassigned by SelectDeck and OnClick.
    /// </summary>
    public static DeckSelector Selected { get; private set; }
    
    public bool LoadingFactsInDeck
    {
        get
        {
             return loading.activeSelf;
        }
        set
        {
            // Refuses to switch the loading indicator off while FactsController still lists a
            // loading fact tagged with this theme. The new-cards marker is refreshed on every
            // other set.
            if (!value && FactsController.Instance.LoadingFacts.Any(fact => fact.tags.Contains(Theme)))
            {
                return;
            }
            newCardsMarker.SetActive(FactsController.Instance.HasPurchasingNotOpenedCards(Theme));
            loading.SetActive(value);
        }
    }

    public virtual void UnSelectAll()
    {
        CardsViewController.Instance.deckViewDownCast.UnSelectAll();
    }

    public void Select(bool state)
    {
        mark.SetActive(state);
    }

    /// <summary>
    /// First throws if no selector in the deck view has this theme. Selected is reassigned even
    /// when state is false.
    /// </summary>
    public static void SelectDeck(string tag, bool state)
    {
        Selected = CardsViewController.Instance.deckViewDownCast.deckSelectorsList.First(deck => deck.Theme == tag);
        Selected.Select(state);
    }

    public override void OnClick()
    {
        MissionControl.CloseFact();
        UnSelectAll();
        Select(true);
        // Unselecting all tiles first leaves only this tile marked.
        Selected = this;
        CardsViewBase.Instance.ResetStateGreyAnimationCards();
        CardsViewBase.Instance.SelectTheme(Theme, shadowDeckImage.Sprite);
        
        CardsViewController.Instance.LastDeckNum(Theme);
    }

    public virtual void CheckUnListenCard()
    {
        // Counts the saved unlistened cards that carry this theme among their tags.
        currentQuantity = SaveController.Instance.AllUnListenCard().FindAll(card => card.tags.Any(item => item == Theme)).Count;

        quantity.text = currentQuantity.ToString();
        counterCard.SetActive(currentQuantity > 0);

        if (!SaveController.Instance.CompleteTags.Contains(Theme))
        {
            goldFrame.SetActive(false);
            return;
        }
        // Returning when the frame is already on keeps the particles and the frame install from
        // repeating on every refresh.
        if (goldFrame.activeSelf)
        {
            return;
        }

        ReceivingGoldFrame();
        CardsViewBase.Instance.InstallGoldFrameForCurrentTag();
    }
    
    public virtual void ReceivingGoldFrame()
    {
        goldFrame.SetActive(true);
        GoldFrameEffectShow();
    }
    
    public void GoldFrameEffectShow()
    {
        foreach (ParticlesController gold in goldFrameEffects)
        {
            gold.PlayParticle();
        }
    }

    public override void SetData(object data)
    {
        // A non-string value gives null, which hides the data window but still flows into the
        // theme and images.
        var tag = data as string;
        
        ShowDataWindow(!string.IsNullOrWhiteSpace(tag));
        
        // The theme is set first because the loading check below reads Theme.
        SetTheme(tag);
        SetDeckImage(tag);
        shadowDeckImage.SetImage(tag);
        
        loading.SetActive( FactsController.Instance.LoadingFacts.Any(fact => fact.tags.Contains(Theme)) );
        CheckUnListenCard();
    }

    protected virtual void SetTheme(string theme)
    {
        Theme = theme;
    }
    
    protected virtual void SetDeckImage(string theme)
    {
        deckImage.SetImage(theme);
    }

    public override object GetData()
    {
        return Theme;
    }
    
    public override void EditData()
    {}
}
