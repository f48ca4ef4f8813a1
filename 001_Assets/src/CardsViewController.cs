/*
 * Concrete card collection view built on CardsViewFabric<CardGUI>. Setting DataElements rebuilds
 * the CardGUI objects under content, scales them through CardsScaler, and shows the scroll slider
 * only when there are more cards than fit the window. Show opens or closes the window: it moves
 * subtitles, logs in and out events, and stores a hide callback to run on close. Start loads the
 * deck list from TagRepository and keeps the energy slider in step with reward animations.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Quests;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class CardsViewController : CardsViewFabric<CardGUI>
{
    [SerializeField] private Slider energySlider;

    [SerializeField] private CardsScaler cardScaler;

    public string previousScene;
    private const int VISIBLE_ON_WINDOW_CARDS = 20;
    private const int VISIBLE_ON_WINDOW_CARDS_NAURASHA = 15;

    public ScrollDecksListView deckViewDownCast => _deckListView as ScrollDecksListView;

    public static new CardsViewController Instance => CardsViewBase.Instance as CardsViewController;

    private int lastDeckNum;

    /// <summary>
    /// Searched for in the scene on every access.
    /// </summary>
    public UnListenCardCounter CardsButtonCounter => FindObjectOfType<UnListenCardCounter>();

    private Action hideCards;

    /// <summary>
    /// With an empty tag it returns the cached index. With a non-empty tag it searches for a deck
    /// with that theme, caches that index, and returns it.
    /// </summary>
    public int LastDeckNum(string tag = "")
    {
        if (string.IsNullOrEmpty(tag))
        {
            return lastDeckNum;
        }
        else
        {
            // FindIndex yields -1 when no deck has that theme, and that -1 is cached and returned.
            lastDeckNum = deckViewDownCast.deckSelectorsList.FindIndex((deck => deck.Theme == tag));
            
            return lastDeckNum;
        }
    }

    private string ElibraryName
    {
        get
        {
            if (VersionController.Instance.Build != Build.Taldania)
            {
                return "elibrary";
            }
            else
            {
                return "elibrary_school";
            }
        }
    }

    public override List<object> DataElements
    {
        get => _dataElements;
        // Each assignment destroys every existing card object. It then creates one card per
        // element, in list order, and applies the current scale coefficient to x and y.
        set
        {
            if (CardsInView.Count != 0)
            {
                foreach (var cardGui in CardsInView)
                {
                    Destroy(cardGui.gameObject);
                }

                CardsInView.Clear();
            }

            _dataElements = value;
            
            var coefficient = cardScaler.Coefficient;

            foreach (var data in _dataElements)
            {
                var cardGo = Instantiate(taskTypePrefab, content.transform).GetComponent<CardGUI>();

                CardsInView.Add(cardGo);

                cardGo.GetComponent<RectTransform>().localScale = new Vector3(coefficient, coefficient, 1f);

                cardGo.SetData(data);
            }

            // Without a slider, the setter ends once the cards are built.
            if (_slider == null)
            {
                return;
            }

            ToZero();
            // The slider is reset to zero and shown only when the cards exceed the window limit:
            // 15 on the Taldania build, 20 otherwise. For example, 18 cards show it on Taldania
            // and hide it elsewhere.
            _slider.gameObject.SetActive(_dataElements.Count >
                                         (VersionController.Instance.Build == Build.Taldania
                                             ? VISIBLE_ON_WINDOW_CARDS_NAURASHA
                                             : VISIBLE_ON_WINDOW_CARDS));
        }
    }


    /// <summary>
    /// Replaces the base Awake and sets the shared instance itself. viewElements gets a new list
    /// holding CardsInView as it is at this point.
    /// </summary>
    protected override void Awake()
    {
        CardsViewBase.Instance = this;
        viewElements = CardsInView.Cast<DataBinded>().ToList();
    }


    public override void Show(bool state)
    {
        Show(state, null, null);
    }

    public void Show(bool state, Action showCallback, Action hideCallback)
    {
        if (state)
        {
            // The hide callback is stored here. Every later Show(false) invokes it until another
            // Show(true) replaces it.
            hideCards = hideCallback;
            SubtitlesBox.ChangeStateSubs(false);
            SubtitlesBox.subtitlesBox.ChangePositionSubtitles(PositionSubtitles.DownPosition);
            EventProcessor.Instance.AddEvent(UserEventType.EventType.In, "CardsCollection");

            deckViewDownCast.UnSelectAll();


            
            if (showCallback != null)
            {
                showCallback();
            }
            else
            {
                // Without a show callback, the current theme is reloaded and its deck image is
                // used as the shadow sprite. It falls back to craft only when CurrentTheme is
                // null.
                SelectTheme(CurrentTheme ?? "craft", Resources.Load<Sprite>(
                        "image/decks/" + (CurrentTheme ?? "craft")),
                    null);
            }

            window.SetActive(true);
        }
        else
        {
            SubtitlesBox.subtitlesBox.ChangePositionSubtitles(SubtitlesBox.subtitlesBox.position);
            ResetStateGreyAnimationCards();
            EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, "CardsCollection");
            CardsButtonCounter.CheckUnListenCard(true);
            hideCards?.Invoke();
            window.SetActive(false);
        }
    }

    public override void UpdateUnListenCounter(List<string> tags)
    {
        // Nothing is done before the deck list has data, or when no tags are given.
        if (_deckListView.DataElements == null || tags.Count < 1)
        {
            return;
        }

        foreach (var deck in deckViewDownCast.deckSelectorsList.Where(deck =>
            deck != null && tags.Contains(deck.Theme)))
        {
            deck.CheckUnListenCard();
        }
    }


    public override List<string> Decks => TagRepository.Instance.GetDecks();

    protected void Start()
    {
        _deckListView.DataElements = new List<object>(Decks);

        // ChangeEnergy ignores the reward amount and copies the saved energy into the slider.
        Rewards.Instance.OnEndRewardAnim += ChangeEnergy;

        cardScaler.InitCardsScaling();
    }

    private void ChangeEnergy(int amount)
    {
        energySlider.value = SaveController.Instance.Energy;
    }

    public void Test()
    {
        // Tests start only while Quest.enoughCardsQuantity is false.
        if (Quest.enoughCardsQuantity) return;
        TestController.Instance.TestByAvailableTestsByStage();
    }
}
