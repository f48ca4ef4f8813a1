/*
 * Base for the card collection screen. It keeps a static Instance, the current theme and the
 * grey-animation state, and it turns facts, tests and nested themes into the object lists that
 * ScrollListView shows through DataElements. SelectTheme records the theme, raises OnThemeChanges
 * and starts an async load that assigns DataElements when it finishes. Word searches go through
 * GetThemeModelsByPartsOfWords, which filters facts and tests and builds ThemeModelData entries.
 * CheckForgottenCards walks saved listened cards, turns those whose timer has run out into
 * forgotten ones, and calls view hooks that subclasses fill in as abstract or empty virtual
 * members.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Scripts.Naurasha;
using UniRx.Async;
using UnityEngine;

#endregion

public abstract class CardsViewBase : ScrollListView
{
    /// <summary>
    /// Callbacks keyed by string; ResetStateGreyAnimationCards clears them together with
    /// blockedGreyAnimation.
    /// </summary>
    public readonly Dictionary<string, Action> GreyAnimationCallbacks = new Dictionary<string, Action>();


    [SerializeField] protected GameObject window;

    [SerializeField] protected GameObject content;
    [SerializeField] protected ListView _deckListView;

    public bool blockedGreyAnimation;

    public abstract bool ClickAnimatorsState { get; }

    /// <summary>
    /// Set in Awake, so the most recently awakened view replaces any earlier one.
    /// </summary>
    public static CardsViewBase Instance { get; protected set; }

    public string CurrentTheme { get; private set; }

    /// <summary>
    /// Uses the window's own active flag, not whether its parents are active.
    /// </summary>
    public bool cardsWindowIsShowed => window.activeSelf;


    protected virtual void Awake()
    {
        Instance = this;
    }


    /// <summary>
    /// Clearing the theme here also raises OnThemeChanges with an empty string for any subscribers.
    /// </summary>
    protected virtual void OnDestroy()
    {
        SetCurrentTheme("");
    }

    public void SetActiveThemeWindow(bool state)
    {
        window.SetActive(state);
    }

    public abstract CardsState StateById(string id);

    /// <summary>
    /// True for cards in the LittleEarned, AlmostEarned or Closed state.
    /// ChangeStateCardAfterListeningForgottenCard uses it to pick the card to open.
    /// </summary>
    protected bool HavePossibilityForgottenTypeOpen(FactCard _factCard)
    {
        return _factCard.state == CardsState.LittleEarned || _factCard.state == CardsState.AlmostEarned ||
               _factCard.state == CardsState.Closed;
    }

    protected List<string> GetNestedThemes(string theme)
    {
        return TagRepository.Instance.TagById(theme).tags;
    }

    /// <summary>
    /// Runs as async void, so callers do not wait for it. DataElements is replaced only after the
    /// cards for the tag are converted, which can be after SelectTheme has already returned.
    /// </summary>
    protected virtual async void SetUpByTagAsync(string tag, Sprite spriteShadowDeck)
    {
        DataElements = await GetDataElements(
            FactsController.Instance.GetFactsByTagAndFilteredByOrder(tag).ToList(),
            spriteShadowDeck);
    }

    public async UniTask<List<object>> GetThemeModelsByPartsOfWords(List<string> partsOfWord, string tag,
        Predicate<ContainsPartOfWordData> additionalFilter)
    {
        // A null or empty tag searches all facts and tests. Any other tag limits the search to
        // that tag.
        if (string.IsNullOrEmpty(tag))
        {
            return await SetUpByPartsOfWordsWithoutTag(partsOfWord, additionalFilter);
        }

        return await SetUpByPartsOfWordsWithTag(partsOfWord, tag, additionalFilter);
    }


    protected async UniTask<List<object>> SetUpByPartsOfWordsWithTag(List<string> partsOfWord, string tag,
        Predicate<ContainsPartOfWordData> additionalFilter)
    {
        var (facts, tests) = FilterElements(
            FactsController.Instance.FilterFromTagByPartOfWord(tag, partsOfWord),
            TestsRepository.Instance.FilterFromThemeByPartOfWord(tag, partsOfWord),
            additionalFilter);

        return await GetDataElements(facts, tests, GetNestedThemes(tag));
    }

    protected async UniTask<List<object>> SetUpByPartsOfWordsWithoutTag(List<string> partsOfWord,
        Predicate<ContainsPartOfWordData> additionalFilter)
    {
        // The two searches are awaited one after the other, facts first.
        var facts = await FactsController.Instance.FilterByWords(partsOfWord);
        var tests = await TestsRepository.Instance.FilterByWords(partsOfWord);


        var (factList, testList) = FilterElements(facts.ToList(), tests, additionalFilter);

        // In this branch the nested themes of the empty tag head the list.
        return await GetDataElements(factList, testList, GetNestedThemes(""));
    }

    /// <summary>
    /// Null inputs come out as null lists because of the ?. operator, and the GetDataElements
    /// overloads treat null as empty.
    /// </summary>
    protected (List<Fact> facts, List<TestData> tests) FilterElements(IEnumerable<Fact> facts,
        List<TestData> tests,
        Predicate<ContainsPartOfWordData> additionalFilter)
    {
        // An element is kept only if its order passes IsWithinRange(0, int.MaxValue) and
        // additionalFilter accepts it. additionalFilter is called only for elements whose order
        // passes.
        var factList = facts?.Where(fact => fact.order.IsWithinRange(0, int.MaxValue) && additionalFilter(fact))
            .ToList();

        var testList = tests?.Where(test => test.Order.IsWithinRange(0, int.MaxValue) && additionalFilter(test))
            .ToList();
        return (factList, testList);
    }

    /// <summary>
    /// Returns an empty list for null or empty input. Otherwise it returns one CardGUIData per
    /// card, carrying the shared shadow sprite and the card's position in the list.
    /// </summary>
    protected async UniTask<List<object>> GetDataElements(List<FactCard> factCards, Sprite spriteShadowDeck)
    {
        var result = new List<object>();
        await UniTask.Run(() =>
        {
            if (factCards != null && factCards.Count > 0)
            {
                result = factCards.Select((fact, i) => new CardGUI.CardGUIData(spriteShadowDeck, fact, i)).Cast<object>()
                    .ToList();
            }
        });
        return result;
    }

    /// <summary>
    /// Builds the list in a fixed order: nested-theme entries, then fact cards, then tests. When
    /// addEmptyModel is set and both cards and tests exist, blank ThemeModelData entries pad the
    /// list before the tests and again after them. This makes the tests begin at a page boundary
    /// after the padding.
    /// </summary>
    protected virtual async UniTask<List<object>> GetDataElements(List<FactCard> factCards, List<TestData> tests,
        List<string> nestedThemes, Sprite spriteShadowDeck, bool addEmptyModel)
    {
        var result = new List<object>();
        await UniTask.Run(() =>
        {
            if (nestedThemes != null && nestedThemes.Any())
            {
                result.AddRange(nestedThemes.Select(theme => new ThemeModelData(null, null, theme)));
            }

            if (factCards != null && factCards.Any())
            {
                result.AddRange(factCards.Select(
                    (fact, i) =>
                        new ThemeModelData(new CardGUI.CardGUIData(spriteShadowDeck, fact, i), null, "")));
            }

            if (tests != null && tests.Any())
            {
                if (factCards != null && factCards.Any())
                {
                    if (addEmptyModel)
                    {
                        result.AddRange(GenerateEmptyModels(result.Count));
                    }

                    result.AddRange(tests.Select(test => new ThemeModelData(null, test, "")));

                    if (addEmptyModel)
                    {
                        result.AddRange(GenerateEmptyModels(result.Count));
                    }
                }
                else
                {
                    result.AddRange(tests.Select(test => new ThemeModelData(null, test, "")));
                }
            }
        });
        return result;
    }

    /// <summary>
    /// Variant for raw Fact search results. Each fact is wrapped in a new FactCard created with 0
    /// and CardsState.Listened, with no shadow sprite, and no padding is added.
    /// </summary>
    protected virtual async UniTask<List<object>> GetDataElements(List<Fact> facts, List<TestData> tests,
        List<string> nestedThemes)
    {
        var result = new List<object>();
        await UniTask.Run(() =>
        {
            if (nestedThemes != null && nestedThemes.Any())
            {
                result.AddRange(nestedThemes.Select(theme => new ThemeModelData(null, null, theme)));
            }

            if (facts != null && facts.Any())
            {
                result.AddRange(
                    facts.Select(
                        (fact, i) => new ThemeModelData(
                            new CardGUI.CardGUIData(null, new FactCard(fact, 0, CardsState.Listened), i), null, "")));
            }

            if (tests != null && tests.Any())
            {
                result.AddRange(tests.Select(test => new ThemeModelData(null, test, "")));
            }
        });
        return result;
    }


    /// <summary>
    /// Returns enough blank entries to fill the current page plus one whole page after it, where a
    /// page is ViewElementsCount items. With 6 per page, 14 items give remainder 2 and 12 - 2 = 10
    /// blanks, ending at 24. 12 items give remainder 0 and 12 - 6 = 6 blanks. When the count is 0
    /// the divisor falls back to 1 and the result is 0.
    /// </summary>
    protected List<ThemeModelData> GenerateEmptyModels(int formedListCount)
    {
        var remainderOfDivision =
            formedListCount %
            (_deckListView.ViewElementsCount != 0 ? _deckListView.ViewElementsCount : 1);
        var nextTrailForNext2Pages = 2 * _deckListView.ViewElementsCount -
                                     (remainderOfDivision == 0 ? _deckListView.ViewElementsCount : remainderOfDivision);

        var modelDataList = new List<ThemeModelData>();
        for (var i = 0; i < nextTrailForNext2Pages; i++)
        {
            modelDataList.Add(new ThemeModelData(null, null, ""));
        }

        return modelDataList;
    }

    /// <summary>
    /// The callback runs right after the async load starts, not after DataElements has been
    /// replaced.
    /// </summary>
    public virtual void SelectTheme(string tag, Sprite spriteShadowDeck, Action callback = null)
    {
        SetCurrentTheme(tag);
        SetUpByTagAsync(tag, spriteShadowDeck);
        callback?.Invoke();
    }


    /// <summary>
    /// Every call raises OnThemeChanges, even when the tag is unchanged.
    /// </summary>
    public void SetCurrentTheme(string newTag)
    {
        CurrentTheme = newTag;
        OnThemeChanges(newTag);
    }

    public virtual void ResetStateGreyAnimationCards()
    {
        blockedGreyAnimation = false;
        GreyAnimationCallbacks.Clear();
    }

    /// <summary>
    /// Counts above 5 are capped at 5. The value from SaveController.AnkiMemberOfSequence becomes
    /// the hours of the returned TimeSpan.
    /// </summary>
    public TimeSpan ForgottenCardsTime(int quantity)
    {
        if (quantity > 5)
        {
            quantity = 5;
        }

        return new TimeSpan(0,
            SaveController.AnkiMemberOfSequence(quantity, SaveController.AnkiForgottenType.Cards), 0, 0);
    }

    /// <summary>
    /// Only cards in the Listened state are checked. Each card's listeningDateTime must match the
    /// exact MM/dd/yyyy hh:mm:ss tt invariant format, or ParseExact throws.
    /// </summary>
    public void CheckForgottenCards(DateTime currentDataTime)
    {
        foreach (var card in SaveController.Instance.GameDataContainer.Cards.Where(card =>
            card.state == CardsState.Listened
        ))
        {
            var time = DateTime.ParseExact(card.listeningDateTime,
                "MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);

            // A timestamp before TimeChecker.customDateTimeForControl is not counted. It is
            // overwritten with the current time and the card stays listened.
            if (time < TimeChecker.customDateTimeForControl)
            {
                card.listeningDateTime =
                    currentDataTime.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
                continue;
            }

            // A card becomes forgotten only once the time since listening is at least
            // ForgottenCardsTime(listeningCount). Shorter gaps skip the card.
            if (!(currentDataTime.Subtract(time) >= ForgottenCardsTime(card.listeningCount))) continue;

            // The saved card is changed in place. Then the fact repository, the visible card, the
            // deck counters and both notifications are updated, in that order.
            card.state = CardsState.Forgotten;

            FactsController.Instance.UpdateFactCardByTag(card);

            ChangeStateFact(card, true);

            UpdateUnListenCounter(card.tags);

            ShowNotificationDeck(true);

            ShowNotificationCards(true);
        }
    }

    public virtual void UpdateUnListenCounter(List<string> tags)
    {
    }

    /// <summary>
    /// Starts as an empty delegate, so it can be raised without a null check.
    /// </summary>
    public event Action<string> OnThemeChanges = delegate { };

    public virtual void ReloadStateCards(int energy, int amount)
    {
    }

    public virtual void ReloadCard(FactCard fact)
    {
    }

    public virtual void ShowPurchaseWindow(PurchaseGUI data)
    {
    }

    public virtual void EnableLoadingUIOnDecks(List<string> decks)
    {
    }

    public virtual void DisableLoadingUIOnDecks(List<string> decks)
    {
    }

    public virtual void ShowNotificationDeck(bool notification)
    {
    }


    public virtual void ShowNotificationCards(bool notification)
    {
    }


    public abstract void InstallGoldFrameForCurrentTag();

    public abstract void ChangeStateFact(CardsData cardsData, bool afterForgot);

    public abstract void ChangeStateCardAfterListeningForgottenCard();

    public abstract void ChangeStateFactBySpeech(string speech);

    public abstract void SetSpeedAnimationsCards(bool showAnimations);

    public abstract void SetImageForCurrentViewCards();

    public abstract bool ExistImageInCurrentView(string imageId);
}
