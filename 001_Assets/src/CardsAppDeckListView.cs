/*
 * Adds queued gold-frame effects and lesson-history-aware browsing to the deck list. Each
 * GoldFrameEffectShow holds a theme tag and an action. The action tries to show the effect on a
 * visible deck with that theme, and on success removes the entry through
 * ThemeViewController.Instance.deckViewDownCast. CheckAndShowGoldEffects runs the queued actions
 * after every page change. When lesson history is not empty, paging past either end shows a
 * message instead of wrapping.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CardsAppDeckListView : BaseCardsAppDeckListView<CardsAppDeckSelector>
{
    public readonly List<GoldFrameEffectShow> goldEffectShow = new List<GoldFrameEffectShow>();
    [SerializeField]
    private GameObject browsingButsQuestItem;

    public class GoldFrameEffectShow
    {
        private string tag;
        private System.Action show;

        public string Tag => tag;
        public System.Action Show => show;

        public GoldFrameEffectShow(string tag)
        {
            this.tag = tag;
            // Removal goes through deckViewDownCast rather than through the list that added the
            // effect. It happens only when ShowGoldEffect reports that a visible deck matched.
            this.show = () =>
                        {
                                if (ThemeViewController.Instance.deckViewDownCast.ShowGoldEffect(this.tag))
                                {
                                    ThemeViewController.Instance.deckViewDownCast.RemoveGoldEffect(this);
                                }
                        };
        }
    }

    public void AddNewGoldEffect(GoldFrameEffectShow effect)
    {
       goldEffectShow.Add(effect);
    }

    public void RemoveGoldEffect(GoldFrameEffectShow effect)
    {
        goldEffectShow.Remove(effect);
    }

    public bool ShowGoldEffect(string theme)
    {
        // Only the decks on the current page are searched, so effects for themes on other pages
        // return false and stay queued.
        var indexDeck = CurrentViewDecks.FindIndex(deck=>deck.Theme == theme);
        if (indexDeck > -1)
        {
            CurrentViewDecks[indexDeck].ReceivingGoldFrame();
            CurrentViewDecks[indexDeck].GoldFrameEffectShow();
            return true;
        }
        return false;
    }
    public void CheckAndShowGoldEffects()
    {
        for (int i = 0; i < goldEffectShow.Count; i++)
        {
            goldEffectShow[i].Show();
        }
    }
    protected override void SetPages()
    {
        base.SetPages();
        // The deck notification is hidden after base.SetPages has already rebuilt the pages and
        // shown page 0.
        ThemeViewController.Instance.ShowNotificationDeck(false);
    }


    public override void NextPage()
    {
        // Paging does nothing while browsingButsQuestItem is inactive.
        if (!browsingButsQuestItem.activeSelf)
        {
            return;
        }
        AudioManager.ClickSound();
        
        // On the last page, a non-empty lesson history shows the themes-lessons message. Otherwise
        // the view wraps to page 0.
        if (DecksByPages.ContainsKey(currentPage + 1))
        {
            SetUp(currentPage + 1);
            ThemeViewController.Instance.ShowNotificationDeck(false);
            CheckAndShowGoldEffects();
        }
        else if (PupilLessonPlayerController.Instance.LessonsHistory.Count > 0)
        {
            ThemeViewController.Instance.ShowThemesLessonsMessage(true);
        }
        else
        {
            SetUp(0);
            ThemeViewController.Instance.ShowNotificationDeck(false);
            CheckAndShowGoldEffects();
        }
        ShowBrowsingButtons();
    }
    public override void PrevPage()
    {
        if (!browsingButsQuestItem.activeSelf)
        {
            return;
        }
        AudioManager.ClickSound();
        // This mirrors NextPage. On the first page it shows the lessons-themes message or wraps to
        // the last key.
        if (DecksByPages.ContainsKey(currentPage - 1))
        {
            SetUp(currentPage - 1);
            ThemeViewController.Instance.ShowNotificationDeck(false);
            CheckAndShowGoldEffects();
        }
        else if (PupilLessonPlayerController.Instance.LessonsHistory.Count > 0)
        {
            ThemeViewController.Instance.ShowLessonsThemesMessage(true);
        }
        else
        {
            SetUp(DecksByPages.Count - 1);
            ThemeViewController.Instance.ShowNotificationDeck(false);
            CheckAndShowGoldEffects();
        }
        ShowBrowsingButtons();
    }
    
    public override void GoToFirstPage()
    {
        base.GoToFirstPage();
        ShowBrowsingButtons();
    }
    
    public override void GoToLastPage()
    {
        base.GoToLastPage();
        ShowBrowsingButtons();
    }

    protected override void ShowBrowsingButtons()
    {
        // The buttons appear while the viewport is active and not every deck is visible. They also
        // appear whenever lesson history is not empty, even if the viewport is hidden.
        browsingButtons.SetActive((viewPort.activeSelf && ViewElements.Count(obj => obj.gameObject.activeSelf) < _dataElements.Count) || PupilLessonPlayerController.Instance.LessonsHistory.Count > 0);
    }

    public void ShowDecksView(bool show)
    {
        viewPort.SetActive(show);
    }
}
