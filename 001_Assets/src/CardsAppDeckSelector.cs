/*
 * Deck tile for one theme that opens the theme on click or, while the theme is locked, runs a
 * hold-to-unlock interaction paid for with energy. The lock state comes from saved theme progress
 * and is reloaded whenever a reward animation ends; the IsLocked setter swaps between the deck
 * image and a shadow with lock icons and rewires the pointer callbacks. A press with enough energy
 * pays, starts particles and runs UnLockEffects; releasing or leaving early goes through
 * SwipeOnDeck, which stops it, reverses the particles, restores energy and, on release, asks for
 * confirmation before replaying the unlock. The tile also shows new-card and lost-fact
 * notifications and lets the NPC name the theme at most once per ten seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Quests;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;
using Quest = Assets.Scripts.Quests.Quest;

public class CardsAppDeckSelector : DeckSelector
{
    [SerializeField] protected ClickListener clickListener;
    [SerializeField] protected Animator shadowDeckAnimator;
    [SerializeField] protected Hint hint;
    [SerializeField] protected List<GameObject> locksCard;
    [SerializeField] protected List<ParticlesController> lockEffects;
    [SerializeField] protected GameObject gameObjectLockEffects;
    [SerializeField] protected List<NotificationEffectData> notificationEffect;
    [SerializeField] protected Image shadowImage;
    [SerializeField] protected GameObject openedCardParticles;
    [SerializeField] protected GameObject openedCardParticlesBackward;
    [SerializeField] protected List<ParticleSystem> forWardParticles;
    [SerializeField] protected List<ParticleSystem> backWardParticles;

    /// <summary>
    /// Returns the gold-frame variant (index 1) while the gold frame is active, otherwise the plain
    /// one (index 0), and hides the other variant's effects on every read; the list needs at least
    /// two entries.
    /// </summary>
    private NotificationEffectData currentNotificationEffect
    {
        get
        {
            if (goldFrame.activeSelf)
            {
                notificationEffect[0].HideAllEffects();
                return notificationEffect[1];
            }

            notificationEffect[1].HideAllEffects();
            return notificationEffect[0];
        }
    }

    /// <summary>
    /// Starts with an empty handler so it can be raised without a null check.
    /// </summary>
    public static event QuestController.SideQuestEventHandler SideQuestEvent = (a, b) => { };

    private static readonly int Shake = Animator.StringToHash("shake");
    private readonly Color idleShadowColor = new Color(0.3f, 0.3f, 0.3f, 1f);
    private readonly Color enterShadowColor = new Color(0.5f, 0.5f, 0.5f, 1f);
    /// <summary>
    /// Filled once in Start, one entry per backward particle system in list order: the end-of-life
    /// size contribution and the start size multiplier, both used by SwipeOnDeck to size the
    /// reversed particles.
    /// </summary>
    private readonly List<float> particlesDeltaSizes = new List<float>();
    private readonly List<float> particlesStartSizes = new List<float>();
    protected Item questItem;
    protected bool isLocked;
    protected bool norlalinSayThemeNameBlocked;
    /// <summary>
    /// Constant added to each computed backward start size in SwipeOnDeck.
    /// </summary>
    private const float CORRECTION_FOR_START_SIZE = 0.33f;

    public virtual bool IsLocked
    {
        get => isLocked;
        set
        {
            isLocked = value;
            // Unlocked: the deck image and notification effects return, the shadow and lock icons
            // go, and the pointer callbacks get their non-unlocking setup.
            if (!value)
            {
                SetUpClickListenerCallbacks(false);
                ShadowDeckOff();
                deckImage.gameObject.SetActive(true);
                notificationEffect.ForEach(effect => effect.gameObject.SetActive(true));
            }
            else
            {
                deckImage.gameObject.SetActive(false);
                shadowDeckImage.gameObject.SetActive(true);
                notificationEffect.ForEach(effect => effect.gameObject.SetActive(false));
                // The energy quantity selects which single lock icon is shown: a value of 2
                // activates only locksCard[2], and a value at or past the list length shows none.
                var locksActive = ContentController.Instance.QuantityEnergyForUnlock(UsageEnergyType.UnlockTheme);
                for (int i = 0; i < locksCard.Count; i++)
                {
                    locksCard[i].SetActive(i == locksActive);
                }
                // Hold-to-unlock callbacks are installed only once that quantity reaches
                // GetLocksCount; below it a press only gives the can't-open feedback.
                SetUpClickListenerCallbacks(locksActive >= ContentController.Instance.GetLocksCount);
            }
        }
    }

    protected virtual void Start()
    {
        LinkingToEnergyChanged();
        // Enter replaces any earlier callback while exit is added with +=, so the shadow-colour
        // reset coexists with the exit handler SetUpClickListenerCallbacks adds.
        clickListener.pointerEnterCallback = OnPointerEnter;
        clickListener.pointerExitCallback += OnPointerExit;
        SetUpParticlesSettings();
        LoadingFactsInDeck = false;
    }

    private void OnDestroy()
    {
        UnLinkingToEnergyChanged();
    }

    public void LinkingToEnergyChanged()
    {
        // Each finished reward animation re-runs SetUpLock; the amount is ignored.
        Rewards.Instance.OnEndRewardAnim += ReloadLock;
    }

    public void UnLinkingToEnergyChanged()
    {
        Rewards.Instance.OnEndRewardAnim -= ReloadLock;
    }

    private void ReloadLock(int amount) => SetUpLock();

    private void SetUpParticlesSettings()
    {
        foreach (ParticleSystem particle in backWardParticles)
        {
            var particleOverTime = particle.sizeOverLifetime;
            
            // Stores the curve multiplier times the last size-curve key's value, the size scale a
            // particle has at the end of its life.
            particlesDeltaSizes.Add(particleOverTime.size.curveMultiplier * particle.sizeOverLifetime.size.curve.keys.Last().value);
            particlesStartSizes.Add(particle.main.startSizeMultiplier);
        }
    }

    private void SetUpClickListenerCallbacks(bool state)
    {
        if (state)
        {
            clickListener.pointerDownCallback = () =>
            {
                // Energy is checked again at press time, since it may have changed after the
                // callbacks were installed.
                if (ContentController.Instance.QuantityEnergyForUnlock(UsageEnergyType.UnlockTheme) < ContentController.Instance.GetLocksCount)
                {
                    CantOpenDeck();
                    return;
                }
                
                // While the map is shown, the back button is hidden and the energy bar canvas is
                // raised with 100; UnLockEffects or SwipeOnDeck later undo this with -100.
                if (TestMapController.Instance.MapShowed)
                {
                    TestMapController.Instance.ShowBackButton(false);
                    ContentController.Instance.StateEnergyBarCanvas(true, 100);
                    if (!string.IsNullOrEmpty(ThemeViewController.Instance.CurrentTheme) && !TestView.Instance.TestsIsShowed)
                    {
                        ContentController.Instance.SetActiveBackToThemesBut(false);
                    }
                }
                SayNorlalinAboutThemeBeforeUnblock(Theme); 
                AudioManager.instance.Play("Healing animation");
                // Energy is paid at press time; SwipeOnDeck gives it back through RecoveryEnergy
                // if the hold is abandoned.
                ContentController.Instance.PayForTheme();
                openedCardParticles.SetActive(true);
                openedCardParticlesBackward.SetActive(false);
                // Started by name so that SwipeOnDeck can stop it with
                // StopCoroutine(nameof(UnLockEffects)).
                StartCoroutine(nameof(UnLockEffects));
                ClickListener.RecordPointerDownEvent();
            };
            // Release passes false and leaving passes true to SwipeOnDeck; only the release path
            // asks for confirmation afterwards.
            clickListener.pointerUpCallback = () =>
            {
                SwipeOnDeck(false);
            };
            clickListener.pointerExitCallback += () =>
            {
                SwipeOnDeck(true);
            };
        }
        else
        {
            // A lock not yet payable answers every press with the can't-open feedback and does
            // nothing on release.
            clickListener.pointerDownCallback = CantOpenDeck;
            clickListener.pointerUpCallback = null;
        }
    }

    private void DisableBackWardEffect()
    {
        openedCardParticlesBackward.SetActive(false);
    }

    /// <summary>
    /// Deck and map swiping are blocked for the whole effect: after 0.5 s the lock opens visually,
    /// and after another 0.85 s the UI is restored, the UnLockTheme side-quest event fires and the
    /// blocking window closes.
    /// </summary>
    private IEnumerator UnLockEffects()
    {
        ThemeViewController.Instance.DisableDecksSwipeDetector(true);
        TestMapController.Instance.DisableSwipeDetector(true);
        yield return new CustomWaitForSeconds(0.5f);
        ContentController.Instance.SetActiveBlockedWindow(true);
        AudioManager.instance.Play("Card lock open");
        gameObjectLockEffects.SetActive(true);
        shadowDeckAnimator.gameObject.SetActive(false);
        deckImage.gameObject.SetActive(true);
        shadowDeckImage.gameObject.SetActive(false);
        LockActiveSelf(false);
        openedCardParticles.SetActive(false);
        yield return new CustomWaitForSeconds(0.85f);
        if (TestMapController.Instance.MapShowed)
        {
            ContentController.Instance.StateEnergyBarCanvas(true, -100);
            if (!string.IsNullOrEmpty(ThemeViewController.Instance.CurrentTheme) && !TestView.Instance.TestsIsShowed)
            {
                ContentController.Instance.SetActiveBackToThemesBut(true);
            }
        }
        gameObjectLockEffects.SetActive(false);
        ThemeViewController.Instance.DisableDecksSwipeDetector(false);
        TestMapController.Instance.DisableSwipeDetector(false);
        SideQuestEvent(QuestController.EventSideQuestType.UnLockTheme, Theme);
        ContentController.Instance.SetActiveBlockedWindow(false);
    }

    private void CantOpenDeck()
    {
        ContentController.Instance.ShowTestsHint();
        ContentController.Instance.ShowEmptyBarAnim();
        // Stop then Play restarts the sound instead of layering it, and resetting shake to false
        // first lets the animator register a fresh true.
        AudioManager.instance.Stop("Negative sound");
        AudioManager.instance.Play("Negative sound");
        shadowDeckAnimator.SetBool(Shake, false);
        shadowDeckAnimator.SetBool(Shake, true);
        Quest.OnNotEnoughEnergy(Theme);
        // The NPC only comments when no one else is speaking.
        if (!QuestController.SomeOneNPCTalking())
        {
            QuestController.GetNPC("norlalin").Say("cardsapp_speech_37");
        }
    }

    public virtual void SetUpLock()
    {
        // A saved progress below zero means locked; zero or more means unlocked.
        IsLocked = SaveController.Instance.GetGameDataFromSave.GetThemeProgress(Theme) < 0;
        DisableBackWardEffect();
    }

    public override void SetData(object data)
    {
        // Quest id is "deck_" plus the data's string form, e.g. data 7 gives "deck_7", with "_2"
        // appended for the hint while the map is shown.
        var questId = "deck_" + data;
        if (hint != null)
        {
            hint.SetId(TestMapController.Instance.MapShowed ? questId + "_2" : questId);
        }

        base.SetData(data);
        newCardsMarker.SetActive(FactsController.Instance.HasPurchasingNotOpenedCards(Theme));
        SetUpLock();
        // Reusing the tile for new data also clears the NPC naming cooldown flag.
        norlalinSayThemeNameBlocked = false;
        NotificationEffectShow(FactsController.Instance.HasLostFactFromTag(Theme), false);
        
        // The Item component is optional; when present it receives the same quest id.
        questItem = GetComponent<Item>();
        
        if (questItem != null)
        {
            questItem.SetId(questId);
        }
    }

    public void OnPointerEnter() => shadowImage.color = enterShadowColor;
    public void OnPointerExit() => shadowImage.color = idleShadowColor;

    public override void OnClick()
    {
        AudioManager.ClickSound();
        ThemeViewController.Instance.SelectTheme(Theme, shadowDeckImage.Sprite, () =>
        {
            // Once the theme is selected, running OpenDeck and EntranceTheme quests are completed
            // and the card notification is hidden.
            QuestController.Instance.ExecuteInRunningQuests<OpenDeckQuest>(quest => { quest.Complete(); });
            QuestController.Instance.ExecuteInRunningQuests<EntranceThemeQuest>(quest => { quest.Complete(); });
            ThemeViewController.Instance.ShowNotificationCards(false);
        });
    }

    public void SayNorlalinAboutThemeBeforeUnblock(string tag)
    {
        // Requests during the cooldown are dropped, so the theme name is said at most once per ten
        // seconds.
        if (norlalinSayThemeNameBlocked)
        {
            return;
        }
        ThemeViewController.Instance.NorlalinSayTheme(tag);
        BlockedSayNameThemeNorlalin();
    }

    /// <summary>
    /// async void without awaiting callers: sets the block, waits 10000 ms, then lifts it, and
    /// overlapping calls simply reset the flag when each delay ends.
    /// </summary>
    private async void BlockedSayNameThemeNorlalin()
    {
        norlalinSayThemeNameBlocked = true;
        await UniTask.Delay(10000);
        norlalinSayThemeNameBlocked = false;
    }

    private void ShadowDeckOff()
    {
        foreach (GameObject lockCard in locksCard)
        {
            lockCard.SetActive(false);
        }
        shadowDeckImage.gameObject.SetActive(false);
    }
    
    public override void ReceivingGoldFrame()
    {
        goldFrame.SetActive(true);
    }

    private void LockActiveSelf(bool active)
    {
        foreach (GameObject lockCard in locksCard)
        {
            lockCard.SetActive(active);
        }
    }

    protected virtual void OnDisable()
    {
        // Invoking the release callback on disable runs SwipeOnDeck(false) when the unlock
        // callbacks are installed, so a tile hidden mid-hold does not leave the blocking window or
        // swipe locks on; with no callback it is skipped.
        clickListener.pointerUpCallback?.Invoke();
        DisableBackWardEffect();
        gameObjectLockEffects.SetActive(false);
    }
    
    public void NotificationEffectShow(bool show, bool withBrightEffect)
    {
        // A show request is dropped while a notification is already showing or the deck is still
        // shadowed; hide requests always go through.
        if ((currentNotificationEffect.NotificationShowed || shadowDeckImage.gameObject.activeSelf) & show)
        {
            return;
        }

        if (show)
        {
            if (withBrightEffect)
            {
                AudioManager.instance.Play("Artifact");
                currentNotificationEffect.BrightEffectShow();
            }
            else
            {
                currentNotificationEffect.SoftEffectShow();
            }
        }
        else
        {
            currentNotificationEffect.HideAllEffects();
        }
    }


    private void SwipeOnDeck(bool swipe)
    {
        // The blocking window and swipe detectors are released on every call, even when nothing
        // else follows.
        ContentController.Instance.SetActiveBlockedWindow(false);
        ThemeViewController.Instance.DisableDecksSwipeDetector(false);
        TestMapController.Instance.DisableSwipeDetector(false);

        // Nothing is reversed when the first lock effect is already playing or the forward
        // particles are no longer active.
        if (lockEffects[0].isPlaying || !openedCardParticles.activeSelf)
        {
            return;
        }

        if (TestMapController.Instance.MapShowed)
        {
            ContentController.Instance.StateEnergyBarCanvas(false, -100);
            TestMapController.Instance.ShowBackButton(true);
            if (!string.IsNullOrEmpty(ThemeViewController.Instance.CurrentTheme) && !TestView.Instance.TestsIsShowed)
            {
                ContentController.Instance.SetActiveBackToThemesBut(true);
            }
        }
        AudioManager.instance.Stop("Healing animation");
        StopCoroutine(nameof(UnLockEffects));
        ClickListener.FailPointerDownEvent("Deck: " + Theme);
        openedCardParticlesBackward.SetActive(true);
        
        // Uses backWardParticles' count to index forWardParticles, so the forward list must be at
        // least as long.
        for (int i = 0; i < backWardParticles.Count; i++)
        {
            // With forward time t, lifetime L, start size S and the stored delta D, xx = t*(M-D)/L
            // and the new start size reduces to S*t/L + 0.33; e.g. S=1, t=0.5, L=2 gives 0.58, so
            // particles reverse from roughly where the forward ones had grown.
            var xx = forWardParticles[i].time * (backWardParticles[i].sizeOverLifetime.size.curveMultiplier - particlesDeltaSizes[i])/ backWardParticles[i].main.startLifetimeMultiplier;
            var backMain = backWardParticles[i].main;
            backMain.startSizeMultiplier = particlesStartSizes[i] * xx / (backWardParticles[i].sizeOverLifetime.size.curveMultiplier - particlesDeltaSizes[i]) + CORRECTION_FOR_START_SIZE;
        }
        
        openedCardParticles.SetActive(false);
        // Pairs with PayForTheme from the press.
        ContentController.Instance.RecoveryEnergy();
        // Only a release asks for confirmation; on confirm the unlock effect is replayed on
        // ContentController as coroutine host instead of this tile.
        if (!swipe)
        {
            ContentController.Instance.SetActiveUnlockConfirm(true, true, shadowDeckImage.Sprite,
                () =>
                {
                    ContentController.Instance.SetActiveBlockedWindow(true);
                    ContentController.Instance.StartCoroutine(UnLockEffects());
                });
        }
    }
}
