/*
 * Displays one card in the main cards view and runs its unlock flow. Show reads the card's loading
 * status, availability and the unlock energy against the lock count, writes a CardsState onto the
 * card and wires the click listener; InstallStateForCard then turns that state into lock, reveal
 * or grey visuals. Holding down an earned card spends energy and starts particles, and
 * ExecuteUnLock unlocks and opens the card half a second later. Letting go or leaving earlier goes
 * to cmd, which plays the particles backward, refunds the energy and may ask for confirmation.
 * Pressing without enough energy plays a shake-and-overturn animator sequence, which
 * ReloadAnimation resets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Quests;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class AppCardsGUI : CardGUI, IQuestMessageDataHolder
{
    [SerializeField] protected GameObject unListenCardBack;
    [SerializeField] protected ClickListener clickListener;
    [SerializeField] protected GameObject openedCardParticles;
    [SerializeField] protected GameObject openedCardParticlesBackward;
    [SerializeField] protected List<ParticleSystem> forWardParticles;
    [SerializeField] protected List<ParticleSystem> backWardParticles;
    [SerializeField] protected Animator factSpriteAnimator;
    [SerializeField] protected Animator frameSpriteAnimator;

    [SerializeField] protected Hint hint;
    [SerializeField] protected InteractableGUI interactableGUI;

    /// <summary>
    /// Animator bool hashes shared by the deck, fact sprite and frame animators: OverTurn runs the
    /// locked-press sequence and FastFinish is set by ReloadAnimation to jump it to its end.
    /// </summary>
    protected static readonly int OverTurn = Animator.StringToHash("OverTurn");
    protected static readonly int OverTurnFastFinish = Animator.StringToHash("FastFinish");

    /// <summary>
    /// One entry per backWardParticles element, in the same order, holding the size reached at the
    /// end of the lifetime curve; cmd reads these by index.
    /// </summary>
    private List<float> particlesDeltaSizes;
    /// <summary>
    /// Start-size multipliers captured once in Start; cmd overwrites the live multipliers, so
    /// repeated cancels always compute from these originals.
    /// </summary>
    private List<float> particlesStartSizes;
    private const float CORRECTION_FOR_START_SIZE = 0.33f;

    /// <summary>
    /// Null when no card has been shown, otherwise the shown card's id.
    /// </summary>
    public object QuestMessageData => _factCard?._id;

    #region Standard Unity methods

    protected virtual void Start()
    {
        // Unsubscribed in OnDestroy so the singleton event does not keep calling a destroyed card.
        Rewards.Instance.OnEndRewardAnim += ReloadLock;
        // Enter is assigned, but exit is appended with +=, so exit handlers added later by
        // SetUpCallbacksForUnblockCard run alongside this one.
        clickListener.pointerEnterCallback = OnPointerEnter;
        clickListener.pointerExitCallback += OnPointerExit;

        // Must run before any cmd call, since cmd indexes both size lists.
        SetUpParticlesSettings();
    }

    protected virtual void OnDisable()
    {
        // Hides both particle objects so a card that is enabled again shows no leftover unlock or
        // cancel effects.
        openedCardParticles.SetActive(false);
        openedCardParticlesBackward.SetActive(false);
    }

    protected virtual void OnEnable()
    {
        ReloadAnimation();
    }

    private void OnDestroy()
    {
        Rewards.Instance.OnEndRewardAnim -= ReloadLock;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// The amount argument is not used; the card is refreshed only once one has been shown.
    /// </summary>
    private void ReloadLock(int amount)
    {
        if (_factCard != null)
        {
            ReloadCard();
        }
    }

    /// <summary>
    /// For each backward particle system, stores the final size as curveMultiplier times the last
    /// curve key, e.g. 2 × 0.5 = 1, next to its start size. Linq Last throws on a curve with no
    /// keys.
    /// </summary>
    private void SetUpParticlesSettings()
    {
        particlesDeltaSizes = new List<float>();
        particlesStartSizes = new List<float>();
        foreach (ParticleSystem backParticle in backWardParticles)
        {
            ParticleSystem.SizeOverLifetimeModule sizeOverLifetimeModule = backParticle.sizeOverLifetime;

            particlesDeltaSizes.Add(sizeOverLifetimeModule.size.curveMultiplier
                                    * backParticle.sizeOverLifetime.size.curve.keys.Last().value);
            particlesStartSizes.Add(backParticle.main.startSizeMultiplier);
        }
    }

    #endregion

    /// <summary>
    /// Only unavailable cards react. InstallStateForCard passes TimeChecker.CurrentTimeCorrect, so
    /// locksCard element 5 is shown when the time check fails, and the unavailable click handler
    /// then skips the purchase window.
    /// </summary>
    public override void NoInternetMarkerDisable(bool disable)
    {
        if (_factCard.state == CardsState.Unavailable)
        {
            locksCard[5].SetActive(!disable);
        }
    }

    public void OnPointerEnter()
    {
        shadowDeck.color = enterShadowColor;
    }

    public void OnPointerExit()
    {
        shadowDeck.color = idleShadowColor;
    }

    public override void Show(FactCard factCard, Sprite shadowDeck, bool afterForgot = false)
    {
        // Clears the previous card's press, release and click handlers because the view is reused;
        // pointerExitCallback is not cleared here.
        clickListener.pointerUpCallback = null;
        clickListener.pointerDownCallback = null;
        clickListener.pointerClickCallback = null;

        if (factCard != null)
        {
            hint.SetId(factCard._id);

            // A card that is still loading skips the availability and energy checks; the new-card
            // marker reads _factCard, not the parameter.
            if (FactsController.Instance.FactLoading(factCard))
            {
                factCard.state = CardsState.Loading;
                base.Show(factCard, shadowDeck, afterForgot);
                newCardsMarker.SetActive(NewPurchasingCard(_factCard));
                return;
            }

            // Availability is checked with the first tag only, so tags must not be empty.
            if (!FactsController.Instance.AvailableFact(factCard.tags[0], factCard._id))
            {
                factCard.state = CardsState.Unavailable;
                // The unavailable card gets a click handler only; it opens the DLC purchase window
                // unless locksCard element 5 is showing.
                clickListener.pointerClickCallback = delegate
                {
                    AudioManager.ClickSound();
                    clickListener.OnPointerExit(null);
                    if (locksCard[5].activeSelf) return;
                    ShowPurchaseByDlc(factCard.dlc);
                };
            }
            else
            {
                var cardsState = factCard.state;

                // The second operand also requires a state below Forgotten, so the whole test is
                // true exactly when cardsState < Forgotten; cards at Forgotten or later keep their
                // stored state.
                if (cardsState < CardsState.Forgotten
                    || ContentController.Instance.QuantityEnergyForUnlock(UsageEnergyType.UnlockCard) <= ContentController.Instance.GetLocksCount
                    && cardsState < CardsState.Forgotten)
                {
                    // Maps energy to a lock level: 0, 1 and 2 give Closed, LittleEarned and
                    // AlmostEarned. Any other value leaves the state as it was before the check
                    // below.
                    switch (ContentController.Instance.QuantityEnergyForUnlock(UsageEnergyType.UnlockCard))
                    {
                        case 0:
                            factCard.state = CardsState.Closed;
                            break;
                        case 1:
                            factCard.state = CardsState.LittleEarned;
                            break;
                        case 2:
                            factCard.state = CardsState.AlmostEarned;
                            break;
                    }

                    // Enough energy overrides the switch. With 3 locks, energy 2 gives
                    // AlmostEarned and lock-press callbacks, while energy 3 gives Earned and the
                    // hold-to-unlock callbacks.
                    if (ContentController.Instance.QuantityEnergyForUnlock(UsageEnergyType.UnlockCard)
                        >= ContentController.Instance.GetLocksCount)
                    {
                        factCard.state = CardsState.Earned;
                        SetUpCallbacksForUnblockCard(true);
                    } else SetUpCallbacksForUnblockCard(false);
                }
                ReloadAnimation();
            }
        }
        // Reached by unavailable and available cards and also by a null card; only a loading card
        // returns early.
        base.Show(factCard, shadowDeck, afterForgot);
    }

    /// <summary>
    /// The lock index passed on is 0 to 2 for the energy levels, 3 for an earned card and 4 for an
    /// unavailable one; any other enum value throws.
    /// </summary>
    protected override void InstallStateForCard(CardsState state, Sprite shadowDeck, bool afterForgot = false)
    {
        InstallSprites(shadowDeck);
        switch (state)
        {
            case CardsState.Loading:
                ClosedStateFact(0);
                LoadingFact = true;
                break;
            case CardsState.Closed:
                ClosedStateFact(0);
                break;
            case CardsState.LittleEarned:
                ClosedStateFact(1);
                break;
            case CardsState.AlmostEarned:
                ClosedStateFact(2);
                break;
            case CardsState.Earned:
                EarnedStateFact(3);
                break;
            case CardsState.Opened:
                // An Opened card goes through the same reveal routine as a fresh unlock.
                OnClickUnLockFact();
                break;
            case CardsState.Listened:
                ShowTheCard(() => { StateGreyEffectsForFact(false); });
                break;
            case CardsState.Forgotten:
                ShowTheCard(() => { StateGreyEffectsForFact(true, afterForgot); });
                break;
            case CardsState.Unavailable:
                ClosedStateFact(4);
                NoInternetMarkerDisable(TimeChecker.CurrentTimeCorrect);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(state), state, null);
        }
    }

    /// <summary>
    /// Returns without showing anything when no purchase entry has the dlc key; otherwise it fills
    /// the DLC window from that entry and shows it.
    /// </summary>
    public static void ShowPurchaseByDlc(string dlc)
    {
        if (CardsAppPurchaseController.Instance.PurchasesData.All(data => data.Key != dlc)){
            return;
        }
        var descriptionPurchaseData = CardsAppPurchaseController.Instance.PurchasesData[dlc];
        CardsAppPurchaseController.Instance.ShowDlc(descriptionPurchaseData._id
            , descriptionPurchaseData.contentDlcData.name
            , descriptionPurchaseData.contentDlcData.description
            , PurchaseGUI.GetPathDescriptionImage(descriptionPurchaseData.contentDlcData.image)
            , descriptionPurchaseData.price);
        CardsAppPurchaseController.Instance.Show();
    }

    /// <summary>
    /// Draws the closed layout for the given index; nothing follows the 100 ms delay, and as async
    /// void the caller cannot await it.
    /// </summary>
    protected override async void EarnedStateFact(int lockIndex)
    {
        ClosedStateFact(lockIndex);
        await UniRx.Async.UniTask.Delay(100);
    }

    protected override void ShowTheCard(Action callback)
    {
        ShowUnListenCardBackground(false);
        base.ShowTheCard(callback);
    }

    /// <summary>
    /// true sets up press-and-hold unlocking; false makes a press play the locked-card feedback.
    /// </summary>
    private void SetUpCallbacksForUnblockCard(bool state)
    {
        if (state)
        {
            clickListener.pointerDownCallback = delegate
            {
                // Energy is checked again at press time because it can change after Show set these
                // callbacks.
                if (ContentController.Instance.QuantityEnergyForUnlock(UsageEnergyType.UnlockCard) < ContentController.Instance.GetLocksCount)
                {
                    OnClickLockFact();
                    return;
                }

                // When TryToFind reports true, the press does nothing further.
                if (interactableGUI.TryToFind())
                {
                    return;
                }

                AudioManager.instance.Play("Healing animation");

                ThemeViewController.Instance.DisableThemesSwipeDetector(true);
                // Energy is spent as soon as the press starts; cmd calls RecoveryEnergy if the
                // hold is cut short.
                ContentController.Instance.PayForCard();
                openedCardParticles.SetActive(true);
                openedCardParticlesBackward.SetActive(false);

                // At 0.5 s ExecuteUnLock runs, and at 1.3 s the effects are hidden and swipes come
                // back; StopAllCoroutines in cmd cancels both.
                StartCoroutine(UnLockEffectsStart());
                StartCoroutine(UnLockEffectsStartFinish(1.3f));
                
                ClickListener.RecordPointerDownEvent();
            };
            // Releasing may lead to the unlock confirmation, while leaving the card passes swipe =
            // true and skips it. The exit handler is appended each time this branch runs.
            clickListener.pointerUpCallback = delegate { cmd(false); };
            clickListener.pointerExitCallback += delegate { cmd(true); };
        }
        else
        {
            clickListener.pointerDownCallback = OnClickLockFact;
            clickListener.pointerUpCallback = null;
        }
    }

    /// <summary>
    /// Increments quantity after the controller has handled the unlock.
    /// </summary>
    public void UnLock()
    {
        ContentController.Instance.UnlockCard(_factCard);
        _factCard.quantity++;
    }

    public override void OnClickFact()
    {
        // Ignored while the unlock effects are active. By the nominal delays, ExecuteUnLock at 0.5
        // s schedules this for 1.35 s and the effects go off at 1.3 s, so the scheduled call gets
        // through.
        if (effects.activeSelf)
        {
            return;
        }

        // Runs only when the fact finished on its own: a forgotten card earns an energy reward,
        // any other card hides its background, and settings are then saved.
        _callbackAfterFact += delegate(bool autoHide)
        {
            if (!autoHide) return;
            if (_factCard.state != CardsState.Forgotten)
                ShowUnListenCardBackground(false);
            else
                Rewards.Instance.EnergyRewardForForgottenCard(_factCard._id);
            SettingsController.Instance.SaveAndUploadSavesSettings();
        };
        
        ContentController.Instance.SetActiveDecksAndThemeWindow(false);
        base.OnClickFact();
        interactableGUI.TryToFind();
    }

    protected override void ClosedStateFact(int lockIndex)
    {
        base.ClosedStateFact(lockIndex);
        StateGreyEffectsForFact(false);
        ShowUnListenCardBackground(false);
    }

    private void ShowUnListenCardBackground(bool show)
    {
        unListenCardBack.SetActive(show);
    }

    /// <summary>
    /// After the reveal, marks the card Opened, clears the new marker, releases deck loading UI for
    /// DLC cards and shows the background.
    /// </summary>
    public override void OnClickUnLockFact()
    {
        ShowTheCard(delegate
        {
            ChangeStateCard(CardsState.Opened);
            newCardsMarker.SetActive(false);
            if (!String.IsNullOrEmpty(_factCard.dlc)) CardsViewBase.Instance.DisableLoadingUIOnDecks(_factCard.tags);
            SetBlockedAnimation();
            StateGreyEffectsForFact(false);
            ShowUnListenCardBackground(true);
        });
    }

    public override void OnClickLockFact()
    {
        var isTrying = interactableGUI.TryToFind();
        // Stops before playing so repeated taps restart the sound; it stays silent when TryToFind
        // reports true.
        AudioManager.instance.Stop("Negative sound");
        if(!isTrying) AudioManager.instance.Play("Negative sound");
        // An enabled deck animator means the sequence is still running, so a second press does not
        // start another.
        if (shakedDeck.enabled) return;
        ShackedAnimEnable(true);
        fact.GetComponent<Button>().interactable = false;
        fact.gameObject.SetActive(true);
        shakedDeck.SetBool(OverTurn, true);
        factSpriteAnimator.SetBool(OverTurn, true);
        if(!isTrying && !QuestController.SomeOneNPCTalking())
        {
            QuestController.GetNPC("norlalin").Say("cardsapp_speech_37");
        }

        // The quest notice and energy hints fire on every press that gets this far.
        Quest.OnNotEnoughEnergy(_factCard._id);
        ContentController.Instance.ShowTestsHint();
        ContentController.Instance.ShowEmptyBarAnim();
        // Started by name so ReloadAnimation can stop it with StopCoroutine(string), which only
        // stops coroutines started by name.
        StartCoroutine(nameof(OverTurnAnimation));
    }

    /// <summary>
    /// Runs about 3.2 s on real time, so timeScale does not affect it: at 0.2 s the frame
    /// overturns, at 2.2 s it turns back, and at 3.2 s the button and animators are restored.
    /// </summary>
    private IEnumerator OverTurnAnimation()
    {
        yield return new WaitForSecondsRealtime(0.2f);
        commonFrame.SetActive(true);
        frameSpriteAnimator.SetBool(OverTurn, true);
        shakedDeck.SetBool(OverTurn, false);
        factSpriteAnimator.SetBool(OverTurn, false);
        yield return new WaitForSecondsRealtime(2f);
        frameSpriteAnimator.SetBool(OverTurn, false);
        yield return new WaitForSecondsRealtime(1f);
        // Cards not yet opened hide the frame and fact again; opened ones keep them showing.
        if (_factCard.state < CardsState.Opened)
        {
            commonFrame.SetActive(false);
            fact.gameObject.SetActive(false);
        }

        fact.GetComponent<Button>().interactable = true;
        ShackedAnimEnable(false);
    }

    protected override void ShackedAnimEnable(bool enable)
    {
        base.ShackedAnimEnable(enable);
        factSpriteAnimator.enabled = enable;
        frameSpriteAnimator.enabled = enable;
    }


    /// <summary>
    /// Cancels a pending overturn, sets FastFinish so all three animators snap to their end, then
    /// after 300 ms that ignore timeScale turns the animators off and clears the flag. As async
    /// void, OnEnable and Show return before it finishes.
    /// </summary>
    protected async void ReloadAnimation()
    {
        StopCoroutine(nameof(OverTurnAnimation));
        fact.GetComponent<Button>().interactable = true;
        ShackedAnimEnable(true);
        FastForwardOverturnAnimation();
        await UniRx.Async.UniTask.Delay(300, true);
        ShackedAnimEnable(false);
        FastBackwardOverturnAnimation();
    }

    /// <summary>
    /// OverTurn is cleared before FastFinish is set, so the animators are not left in the overturn
    /// sequence.
    /// </summary>
    protected void FastForwardOverturnAnimation()
    {
        shakedDeck.SetBool(OverTurn, false);
        factSpriteAnimator.SetBool(OverTurn, false);
        frameSpriteAnimator.SetBool(OverTurn, false);

        shakedDeck.SetBool(OverTurnFastFinish, true);
        factSpriteAnimator.SetBool(OverTurnFastFinish, true);
        frameSpriteAnimator.SetBool(OverTurnFastFinish, true);
    }

    protected void FastBackwardOverturnAnimation()
    {
        shakedDeck.SetBool(OverTurnFastFinish, false);
        factSpriteAnimator.SetBool(OverTurnFastFinish, false);
        frameSpriteAnimator.SetBool(OverTurnFastFinish, false);
    }

    private IEnumerator UnLockEffectsStart()
    {
        yield return new CustomWaitForSeconds(0.5f);
        ExecuteUnLock();
    }

    /// <summary>
    /// Order matters: CheckLastOpenCardByTheme runs before UnLock, OnClickFact is scheduled 0.85 s
    /// later, and the press callbacks are cleared so another press cannot start a second unlock.
    /// </summary>
    private void ExecuteUnLock()
    {
        _callbackAfterFact += autoHide =>
        {
            // Completes any running OpenCardsQuest once the fact played after this unlock ends.
            QuestController.Instance.ExecuteInRunningQuestsOnlyT<OpenCardsQuest>(quest => quest.Complete(new FactGUI.FactListenData(false, _factCard)));
        };
        ContentController.Instance.SetActiveBlockedWindow(true);

        CheckLastOpenCardByTheme();
        Invoke(nameof(OnClickFact), 0.85f);
        clickListener.pointerDownCallback = null;
        clickListener.pointerUpCallback = null;
        openedCardParticles.SetActive(false);
        effects.SetActive(true);
        UnLock();
        OnClickUnLockFact();
        UpdateUnListenCardCounter();
        AudioManager.instance.Play("Card lock open");
    }

    /// <summary>
    /// swipe is true when the pointer left the card and false on release.
    /// </summary>
    private void cmd(bool swipe)
    {
        ThemeViewController.Instance.DisableThemesSwipeDetector(false);
        // Returns when the hold is not in progress, for example after ExecuteUnLock has hidden the
        // particles at 0.5 s; swipes are turned back on even then.
        if (lockEffects[0].isPlaying || !openedCardParticles.activeSelf)
        {
            return;
        }
        AudioManager.instance.Stop("Healing animation");
        StopAllCoroutines();
        ClickListener.FailPointerDownEvent("Card: " + _factCard._id);
        openedCardParticlesBackward.SetActive(true);
        // Starts each backward system where its forward partner left off; the curve term cancels,
        // so size = start × forwardTime / lifetime + 0.33, e.g. 1 × 0.6 / 1.2 + 0.33 = 0.83.
        // forWardParticles must be at least as long as backWardParticles.
        for (var index = 0; index < backWardParticles.Count; index++)
        {
            var newTime = forWardParticles[index].time
                             * (backWardParticles[index].sizeOverLifetime.size.curveMultiplier - particlesDeltaSizes[index])
                             / backWardParticles[index].main.startLifetimeMultiplier;

            var mainModule = backWardParticles[index].main;
            mainModule.startSizeMultiplier = particlesStartSizes[index]
                                             * newTime
                                             / (backWardParticles[index].sizeOverLifetime.size.curveMultiplier
                                                - particlesDeltaSizes[index])
                                             + CORRECTION_FOR_START_SIZE;
        }

        openedCardParticles.SetActive(false);
        // Refunds the energy that the press spent.
        ContentController.Instance.RecoveryEnergy();
        ContentController.Instance.SetActiveBlockedWindow(false);
        // Leaving the card, or a card at Forgotten or later, gets no confirmation.
        if (swipe || _factCard.state >= CardsState.Forgotten) return;
        // The confirm callback unlocks directly and uses a shorter 0.8 s finish, since no 0.5 s
        // hold delay comes first.
        ContentController.Instance.SetActiveUnlockConfirm(true, false, fact.sprite, delegate
        {
            ContentController.Instance.SetActiveBlockedWindow(true);
            ThemeViewController.Instance.DisableThemesSwipeDetector(true);
            ExecuteUnLock();
            StartCoroutine(UnLockEffectsStartFinish(0.8f));
        });
    }

    private IEnumerator UnLockEffectsStartFinish(float delay)
    {
        yield return new CustomWaitForSeconds(delay);
        ContentController.Instance.SetActiveBlockedWindow(false);
        effects.SetActive(false);
        ThemeViewController.Instance.DisableThemesSwipeDetector(false);
    }

    private void CheckLastOpenCardByTheme()
    {
        // True when exactly one card of the current theme is still unsaved, e.g. 10 facts with 9
        // saved; the check runs before UnLock.
        if (FactsController.Instance.GetFactsByTag(ThemeViewController.Instance.CurrentTheme).Count - SaveController.Instance.CardsByThemeCount(ThemeViewController.Instance.CurrentTheme) == 1)
            ThemeViewController.Instance.deckViewDownCast.AddNewGoldEffect(new CardsAppDeckListView.GoldFrameEffectShow(ThemeViewController.Instance.CurrentTheme));
    }

    protected override void InstallSprites(Sprite shadowDeck)
    {
        // A newly purchased DLC card with purchase data shows the DLC image once PictureRepository
        // supplies it, and the parameter is ignored; any other card uses the parameter.
        if (NewPurchasingCard(_factCard) && CardsAppPurchaseController.Instance.PurchasesData.ContainsKey(_factCard.dlc))
        {
            PictureRepository.Instance.TryGetAndPut(CardsAppPurchaseController.Instance.PurchasesData[_factCard.dlc].contentDlcData.image
                ,"image/"+PurchaseGUI.GetPathDescriptionImage(CardsAppPurchaseController.Instance.PurchasesData[_factCard.dlc].contentDlcData.image)
                , cachedObj =>
            {
                this.shadowDeck.sprite = cachedObj.sprite;
                SetImage();
            },this.shadowDeck);
        }
        else
        {
            this.shadowDeck.sprite = shadowDeck;
            SetImage();
        }
    }
}
