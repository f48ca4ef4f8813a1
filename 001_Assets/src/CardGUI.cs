/*
 * Shows one card cell and picks its look from the card's state: lock icons over a shadow deck, an
 * animated earned reveal, or the face with a frame and optional grey effects. SetData or Show goes
 * through BaseShow, which cancels any pending reveal, builds a new FactCard from the argument and
 * hands its state to InstallStateForCard. The earned reveal is an async sequence that ends in the
 * same unlock path a click on an Opened card uses. Clicking passes the card to FactGUI, and a
 * one-shot handler then updates the state to Listened or reopens a forgotten card. The grey click
 * animation is coordinated with other cards through a shared flag and a callback dictionary on
 * CardsViewBase.Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class CardGUI : BaseCardGUI
{
    /// <summary>
    /// Read-only bundle taken by SetData: the card, its shadow-deck sprite, and the position that
    /// is later passed to FactGUI when the card is played.
    /// </summary>
    public class CardGUIData
    {
        private readonly Sprite spriteShadowDeck;
        private readonly FactCard card;
        private readonly int viewDataElementsPosition;

        public Sprite SpriteShadowDeck => spriteShadowDeck;

        public FactCard Card => card;

        public int ViewDataElementsPosition => viewDataElementsPosition;

        public CardGUIData(Sprite sprite, FactCard factCard, int position)
        {
            spriteShadowDeck = sprite;
            card = factCard;
            viewDataElementsPosition = position;
        }
    }

    [SerializeField]
    protected GameObject commonFrame;

    [SerializeField]
    protected GameObject silverFrame;

    [SerializeField]
    protected GameObject goldFrame;

    [SerializeField]
    protected new GameObject effects;

    [SerializeField]
    protected GameObject loading;

    [SerializeField]
    protected GameObject newCardsMarker;

    [SerializeField]
    protected Image shadowDeck;

    [SerializeField]
    protected Animator shakedDeck;

    [SerializeField]
    protected List<GameObject> locksCard;

    [SerializeField]
    protected List<ParticlesController> lockEffects;

    [SerializeField]
    protected Animator cardObjClickAnimator;

    [SerializeField]
    protected List<NotificationEffectData> lostCardEffects;

    /// <summary>
    /// OnClickFact adds handlers with +=, and StartPlayFactInQuestGui sets the field to null after
    /// invoking it, so each added handler runs at most once.
    /// </summary>
    protected Action<bool> _callbackAfterFact;

    /// <summary>
    /// Hash of the animator bool parameter that OnClickLockFact switches to play the shake.
    /// </summary>
    protected static readonly int Shake = Animator.StringToHash("shake");

    private bool greyEffectState;

    /// <summary>
    /// SetData resets the shadow image to this full-white tint whenever it receives new data.
    /// </summary>
    protected readonly Color idleShadowColor = new Color(1, 1, 1, 1);
    protected readonly Color enterShadowColor = new Color(0.5f, 0.5f, 0.5f, 1);

    protected FactEventDetails factEventDetails;

    public int PositionInDataElements { get; protected set; }

    /// <summary>
    /// True only when dlc is non-empty and the state lies strictly between Closed and Opened in the
    /// enum's numeric order.
    /// </summary>
    public static bool NewPurchasingCard(FactCard factCard)
    {
        return string.IsNullOrEmpty(factCard.dlc) == false && factCard.state > CardsState.Closed && factCard.state < CardsState.Opened;
    }

    /// <summary>
    /// Source for the current EarnedStateFact sequence; it stays null until the first reveal
    /// starts.
    /// </summary>
    CancellationTokenSource cancellationTokenSource;

    public bool openCardEffectShowing => effects.activeSelf;

    public bool clickAnimatorEnabled => cardObjClickAnimator.enabled;

    public Sprite ShadowDeck => shadowDeck.sprite;

    protected bool LoadingFact
    {
        get => loading.activeSelf;
        set => loading.SetActive(value);
    }

    /// <summary>
    /// The cancel comes first so a pending reveal cannot change the cell after new data arrives. A
    /// null card clears the image and hides the cell. Otherwise later state edits go to the new
    /// _factCard and not to the object that was passed in.
    /// </summary>
    protected void BaseShow(FactCard factCard, Sprite shadowDeck, bool afterForgot = false)
    {
        CancelTokenizeTasks();
        if (factCard == null)
        {
            _factCard = null;
            SetFactSprite(null);
            Hide();
            return;
        }

        _factCard = new FactCard(factCard);

        InstallStateForCard(_factCard.state, shadowDeck, afterForgot);
    }

    public virtual void Show(FactCard factCard, Sprite shadowDeck = null, bool afterForgot = false)
    {
        // Clears the loading overlay first; InstallStateForCard turns it back on only for the
        // Loading state.
        LoadingFact = false;
        BaseShow(factCard, shadowDeck, afterForgot);
    }

    /// <summary>
    /// Loading, Closed and Unavailable show lock 0, and Loading also shows the spinner.
    /// LittleEarned shows lock 1 and AlmostEarned lock 2. Earned runs the reveal starting from lock
    /// 3. Opened goes straight to the unlock path. Listened and Forgotten show the face with grey
    /// effects off or on. Any other value throws.
    /// </summary>
    protected virtual void InstallStateForCard(CardsState state, Sprite shadowDeck, bool afterForgot = false)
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
                OnClickUnLockFact();
                break;
            case CardsState.Listened:
                ShowTheCard(() => { StateGreyEffectsForFact(false, false); });
                break;
            case CardsState.Forgotten:
                ShowTheCard(() => { StateGreyEffectsForFact(true, afterForgot); });
                break;
            case CardsState.Unavailable:
                ClosedStateFact(0);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(state),state,null);
        }
    }

    protected virtual void InstallSprites(Sprite shadowDeck)
    {
        this.shadowDeck.sprite = shadowDeck;
        SetImage();
    }

    /// <summary>
    /// Calls base.SetImage only for states after Loading in enum order. It reads _factCard, which
    /// BaseShow has set before InstallSprites calls this.
    /// </summary>
    public override void SetImage()
    {
        if (_factCard.state <= CardsState.Loading)
        {
            return;
        }

        base.SetImage();
    }

    /// <summary>
    /// Goes through BaseShow, so the stored card is replaced by a new FactCard built from itself
    /// and its look is rebuilt.
    /// </summary>
    public void ReloadCard()
    {
        Show(_factCard, shadowDeck.sprite);
    }

    public virtual void ReloadCard(FactCard factCard)
    {
        Show(factCard, shadowDeck.sprite);
    }

    public virtual void NoInternetMarkerDisable(bool disable)
    {
        
    }

    public virtual void Hide()
    {
        DisableFrames();
        fact.gameObject.SetActive(false);
    }

    protected virtual void DisableFrames()
    {
        commonFrame.SetActive(false);
        silverFrame.SetActive(false);
        goldFrame.SetActive(false);
    }

    /// <summary>
    /// allCardThemes is false only when one of the card's tags is completed and the current theme
    /// is completed too, and then only the gold frame shows. Otherwise quantity 1–2 gives common,
    /// 3–5 silver, 6 or more gold, and 0 shows no frame. For example, quantity 4 with no completed
    /// tag gives silver.
    /// </summary>
    public virtual void ChangeFrame(int quantity)
    {
        bool allCardThemes = !_factCard.tags.Any(theme => SaveController.Instance.CompleteTags.Contains(theme)) ||
                            !SaveController.Instance.CompleteTags.Contains(CardsViewBase.Instance.CurrentTheme);
        commonFrame.SetActive(quantity > 0 && quantity < 3 && allCardThemes);
        silverFrame.SetActive(quantity >= 3 && quantity < 6 && allCardThemes);
        goldFrame.SetActive(quantity >= 6 || !allCardThemes);
    }

    /// <summary>
    /// Closed look: frames off, shadow deck on, face hidden, and one lock icon shown.
    /// </summary>
    protected virtual void ClosedStateFact(int lockIndex)
    {
        DisableFrames();
        shadowDeck.gameObject.SetActive(true);
        fact.gameObject.SetActive(false);
        ChangeLockOnCard(lockIndex);
    }

    /// <summary>
    /// Shows the closed look with the given lock and waits 1000 ms. It then turns the effects on,
    /// hides every lock, waits another 1000 ms and plays each lock particle. Only the first
    /// particle gets OnClickUnLockFact, so the unlock happens through that one. If either wait
    /// returns false, the remaining steps are skipped.
    /// </summary>
    protected virtual async void EarnedStateFact(int lockIndex)
    {
        // Replaces the previous source, which BaseShow has already cancelled, so only the latest
        // sequence can be stopped by OnDestroy.
        cancellationTokenSource = new CancellationTokenSource();
        ClosedStateFact(lockIndex);
        if (await UniTaskExtension.DelayOrCancelling(1000, cancellationTokenSource))
        {
            effects.SetActive(true);
            LockActiveSelf(false);
            if (await UniTaskExtension.DelayOrCancelling(1000, cancellationTokenSource))
            {
                for (var i = 0; i < lockEffects.Count; i++)
                {
                    if (i == 0)
                    {
                        lockEffects[i].PlayParticle(OnClickUnLockFact);
                    }
                    else
                    {
                        lockEffects[i].PlayParticle();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Cancels without disposing or clearing the field; the cancelled source stays there until
    /// EarnedStateFact replaces it.
    /// </summary>
    void CancelTokenizeTasks()
    {
        cancellationTokenSource?.Cancel();
    }

    /// <summary>
    /// Stops a pending reveal so its later steps do not run on a destroyed cell.
    /// </summary>
    private void OnDestroy()
    {
        CancelTokenizeTasks();
    }

    /// <summary>
    /// The face is active and its frame set before the callback runs, so callbacks act on the
    /// visible card.
    /// </summary>
    protected virtual void ShowTheCard(Action callback)
    {
        shadowDeck.gameObject.SetActive(false);
        ChangeFrame(_factCard.quantity);
        fact.gameObject.SetActive(true);
        callback?.Invoke();
    }

    /// <summary>
    /// A card that is still Closed is first added to the save. The card is then set to Listened,
    /// its look is rebuilt from that state, and the unlistened counter is refreshed for its tags.
    /// </summary>
    public virtual void OpenCardForgottenType()
    {
        if (_factCard.state == CardsState.Closed)
        {
            FactsController.Instance.AddCardToSave(_factCard);
        }

        ChangeStateCard(CardsState.Listened);
        InstallStateForCard(_factCard.state, shadowDeck.sprite);
        UpdateUnListenCardCounter();
    }

    protected virtual void UpdateUnListenCardCounter()
    {
        CardsViewBase.Instance.UpdateUnListenCounter(_factCard.tags);
    }

    /// <summary>
    /// Sets the local copy before notifying FactsController, because later checks in this class
    /// read _factCard.state.
    /// </summary>
    protected virtual void ChangeStateCard(CardsState newState)
    {
        _factCard.state = newState;
        FactsController.Instance.ChangeStateCard(_factCard, newState);
    }

    /// <summary>
    /// show false hides every effect. show true gives each effect the bright or the soft version,
    /// and the bright path plays the "Artifact" sound once for each entry in the list.
    /// </summary>
    protected void ShowLostCardsEffects(bool show, bool withBrightEffect)
    {
        foreach (var effect in lostCardEffects)
        {
            if (show)
            {
                if (withBrightEffect)
                {
                    AudioManager.instance.Play("Artifact");
                    effect.BrightEffectShow();
                }
                else
                {
                    effect.SoftEffectShow();
                }
            }
            else
                effect.HideAllEffects();
        }
    }

    /// <summary>
    /// Turning effects on: if another card holds blockedGreyAnimation, this card queues at most one
    /// callback under its id. That callback starts its animation later unless the card has become
    /// Listened by then. If no card holds the block, this card starts animating and takes the block
    /// itself.
    /// </summary>
    protected virtual void StateGreyEffectsForFact(bool state, bool afterForgot = false)
    {
        ShowLostCardsEffects(state, afterForgot);
        if (state)
        {
            if (CardsViewBase.Instance.blockedGreyAnimation)
            {
                if (CardsViewBase.Instance.GreyAnimationCallbacks.ContainsKey(_factCard._id) == false)
                {
                    CardsViewBase.Instance.GreyAnimationCallbacks.Add(_factCard._id, () =>
                    {
                        if (_factCard.state == CardsState.Listened)
                            return;
                        StartGreyAnimation(true);
                    });
                }

                return;
            }

            StartGreyAnimation(true);
            return;
        }

        // Turning off while callbacks are queued: if this card is animating, it hands the
        // animation to the first queued card that is not Listened and removes that entry. Its own
        // entry is removed and its animator turned off. With nothing queued, the block is released
        // unless ClickAnimatorsState is set.
        if (CardsViewBase.Instance.GreyAnimationCallbacks.Count > 0)
        {
            if (cardObjClickAnimator.enabled)
            {
                // Stays empty when every queued entry belongs to a Listened card. Removal waits
                // until after the loop because a Dictionary cannot be changed while it is being
                // enumerated.
                string target = "";
                foreach (var callback in CardsViewBase.Instance.GreyAnimationCallbacks.Where(pair =>
                    !(CardsViewBase.Instance.StateById(pair.Key) == CardsState.Listened)))
                {
                    callback.Value.Invoke();
                    target = callback.Key;
                    break;
                }

                if (string.IsNullOrEmpty(target) == false)
                {
                    CardsViewBase.Instance.GreyAnimationCallbacks.Remove(target);
                }
            }

            if (CardsViewBase.Instance.GreyAnimationCallbacks.ContainsKey(_factCard._id))
            {
                CardsViewBase.Instance.GreyAnimationCallbacks.Remove(_factCard._id);
            }

            SetStateAnimators(false);
        }
        else if (CardsViewBase.Instance.ClickAnimatorsState)
        {
            SetStateAnimators(false);
        }
        else
        {
            StartGreyAnimation(false);
        }
    }

    /// <summary>
    /// Sets the shared block flag and this card's animator to the same value, so the card that
    /// animates is the one holding the block.
    /// </summary>
    public virtual void StartGreyAnimation(bool state)
    {
        CardsViewBase.Instance.blockedGreyAnimation = state;
        SetStateAnimators(state);
    }

    protected void SetStateAnimators(bool state)
    {
        cardObjClickAnimator.enabled = state;
    }

    /// <summary>
    /// Speed 0 freezes the click animation but leaves the animator enabled.
    /// </summary>
    public void SetSpeedAnimations(bool showAnimation)
    {
        cardObjClickAnimator.speed = showAnimation ? 1 : 0;
    }

    /// <summary>
    /// The negative sound restarts on every click. While a shake runs, its animator is enabled for
    /// 1000 ms, and that is how a running shake is detected and left alone.
    /// </summary>
    public virtual async void OnClickLockFact()
    {
        AudioManager.instance.Stop("Negative sound");
        AudioManager.instance.Play("Negative sound");
        if (shakedDeck.enabled)
            return;
        ShackedAnimEnable(true);
        shakedDeck.SetBool(Shake, false);
        shakedDeck.SetBool(Shake, true);
        await UniTask.Delay(1000);
        ShackedAnimEnable(false);
    }

    protected virtual void ShackedAnimEnable(bool enable)
    {
        shakedDeck.enabled = enable;
    }

    /// <summary>
    /// After the face is shown, the card is marked Opened and its new-card marker hidden. Deck
    /// loading UI is cleared for dlc cards, the block flag is recomputed, and grey effects are
    /// turned off.
    /// </summary>
    public virtual void OnClickUnLockFact()
    {
        ShowTheCard(() =>
        {
            ChangeStateCard(CardsState.Opened);
            newCardsMarker.SetActive(false);
            if (!string.IsNullOrEmpty(_factCard.dlc))
            {
                CardsViewBase.Instance.DisableLoadingUIOnDecks(_factCard.tags);
            }
            SetBlockedAnimation();
            StateGreyEffectsForFact(false, false);
        });
    }

    /// <summary>
    /// The block stays on while any card is waiting in GreyAnimationCallbacks.
    /// </summary>
    protected virtual void SetBlockedAnimation()
    {
        CardsViewBase.Instance.blockedGreyAnimation = CardsViewBase.Instance.GreyAnimationCallbacks.Count > 0;
    }

    public override void OnClick()
    {
        OnClickFact();
    }

    /// <summary>
    /// fullListen true turns grey effects off and updates the counter. A card that is not Forgotten
    /// then becomes Listened. A Forgotten card gets its listening count updated and is reopened,
    /// and notification cards are hidden. fullListen false only records the fact as seen.
    /// </summary>
    public virtual void OnClickFact()
    {
        factEventDetails = new FactEventDetails(_factCard._id);
        _callbackAfterFact += autoHide =>
        {
            if (autoHide)
            {
                StateGreyEffectsForFact(false, false);
                UpdateUnListenCardCounter();
                if (_factCard.state != CardsState.Forgotten)
                {
                    ChangeStateCard(CardsState.Listened);
                    factEventDetails.FullListenFact();
                }
                else
                {
                    SaveController.Instance.GameDataContainer.UpdateListeningCountCard(_factCard._id);
                    OpenCardForgottenType();
                    factEventDetails.ListenedForgottenFact();

                    CardsViewBase.Instance.ShowNotificationCards(false);
                }
            }
            else
            {
                OnFactClosedBeforehand(_factCard.state);
            }
        };
        StartPlayFactInQuestGui();
    }

    protected virtual void OnFactClosedBeforehand(CardsState state)
    {
        factEventDetails.SeenFact();
    }

    /// <summary>
    /// FactGUI's completion passes fullListen to the accumulated handlers and then clears them.
    /// </summary>
    protected void StartPlayFactInQuestGui()
    {
        AudioManager.instance.Play("Card open");

        FactGUI.Instance.Show(_factCard, (data) =>
        {
            _callbackAfterFact?.Invoke(data.fullListen);
            _callbackAfterFact = null;
        }, PositionInDataElements);
    }

    protected virtual void UpdateStateAfterListenForgotCard()
    {
        CardsViewBase.Instance.ChangeStateCardAfterListeningForgottenCard();
    }

    /// <summary>
    /// Exactly one lock icon is visible afterwards.
    /// </summary>
    public virtual void ChangeLockOnCard(int lockIndex = 0)
    {
        LockActiveSelf(false);
        // lockIndex must be a valid index into locksCard.
        locksCard[lockIndex].SetActive(true);
    }

    protected void LockActiveSelf(bool active)
    {
        foreach (GameObject lockIcon in locksCard)
        {
            lockIcon.SetActive(active);
        }
    }

    /// <summary>
    /// Because of the as-cast, any other data type arrives as null. base.SetData still receives it,
    /// and the method then returns without changing this card.
    /// </summary>
    public override void SetData(object data)
    {
        CardGUIData cardGUIData = data as CardGUIData;
        base.SetData(cardGUIData);

        if (cardGUIData == null)
            return;

        shadowDeck.color = idleShadowColor;

        PositionInDataElements = cardGUIData.ViewDataElementsPosition;
        Show(cardGUIData.Card, cardGUIData.SpriteShadowDeck);
    }
}
