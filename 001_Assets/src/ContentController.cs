/*
 * Drives the main card-app screen: the energy bar and its animations, theme and card unlocking,
 * the test, back and deck buttons, and the editor-only tools. It also schedules local reminders
 * when the game is paused and awards energy for time spent in and away from the session. Unity
 * lifecycle order matters: Awake fills the static Instance and starts the session stopwatch. Start
 * then subscribes to reward, test-view and time events through Link and draws the bar, and
 * OnDisable removes those same handlers. Bar animations run one at a time through a single
 * LateUpdate delegate, which each new energy operation replaces. Dates saved for sessions, cards
 * and quests all use the invariant 12-hour "MM/dd/yyyy hh:mm:ss tt" format, so writing and parsing
 * must agree.
 */
using System;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UniRx.Async;
using System.Diagnostics;
using Assets.Scripts.Quests;
using CardsApp.Configs;
using Unity.VectorGraphics;
using Debug = UnityEngine.Debug;

public class ContentController : MonoBehaviour, IExtractFirstFrame
{
    /// <summary>
    /// Set by the first instance to reach Awake; a later instance destroys its own GameObject.
    /// </summary>
    public static ContentController Instance { get; protected set; }

    #region SerializeFiels
    [SerializeField] private Slider energyBar;
    [SerializeField] private Text energyText;
    [SerializeField] private GameObject themeSelector;
    [SerializeField] private GameObject backGround;
    [SerializeField] private GameObject backGroundTargetTheme;
    
    [SerializeField] private Hint buttonTestHint;
    
    [SerializeField] protected Canvas energyBarCanvas;
    [SerializeField] private GameObject blockedWindow;
    [SerializeField] protected UnityEngine.Video.VideoPlayer videoPlayer;
    [SerializeField] protected Sprite brokenVideo;

    [Header("Effects")] 
    [SerializeField] private Animator energyBarAnimator;
    [SerializeField] private GameObject shineEnergyBar;
    [SerializeField] private Text howMuchAddEnergy;
    
    /// <summary>
    /// Animator parameter hashes, computed once so that SetBool does not hash the string on each
    /// call.
    /// </summary>
    private static readonly int ScaleBar = Animator.StringToHash("ScaleBar");
    private static readonly int EmptyBar = Animator.StringToHash("EmptyBar");

    [Header("UnlockElementWindow")]
    [SerializeField] private GameObject confirmUnlock;
    [SerializeField] private SVGImage unLockElement;
    [SerializeField] private Button confirmUnLock;
    [SerializeField] private Text confirmButText;
    [SerializeField] private Text unlockPrice; 
    [SerializeField] private List<GameObject> energyBalloons;
    
    [Header("NotificationEffects")] 
    [SerializeField] private NotificationEffectData testButtonNotification;
    [SerializeField] private NotificationEffectData backButtonNotification; 
    [SerializeField] private NotificationEffectData prevButtonDecksNotification;
    [SerializeField] private NotificationEffectData nextButtonDecksNotification;
    [SerializeField] private NotificationEffectData prevButtonCardsNotification;
    [SerializeField] private NotificationEffectData nextButtonCardsNotification;
    [SerializeField] private NotificationEffectData lessonButtonNotification;
    
    [Header("Buttons")] 
    [SerializeField] private Button marketButton;
    [SerializeField] private GameObject emptyObjRightTop;
    [SerializeField] protected GameObject backToThemes;
    [SerializeField] protected Button testButton;
    [SerializeField] protected Button testDisableButton;
    [SerializeField] private GameObject slideShowButton;
    [SerializeField] private Image marketButtonGiftMarker;
    [SerializeField] private GameObject noInternetMarker;
    [SerializeField] private GameObject goToLessonCompleteMarker;
    
    [Header("Editor buts")] 
    [SerializeField] private GameObject toolBoxEditor;
    [SerializeField] private Toggle changeQuestScene;
    #endregion

    [Header("Content Settings")]
    [SerializeField] protected CardsAppConfig cardsAppConfig;
    
    /// <summary>
    /// Sorting order the energy bar canvas returns to when it is shown normally;
    /// StateEnergyBarCanvas falls back to it.
    /// </summary>
    protected int startLayerOrderEnergyBar;

    /// <summary>
    /// Per-frame bar animation run in LateUpdate. Only one exists at a time, and each animation
    /// clears it to null when it finishes.
    /// </summary>
    private Action lateUpdateAction;
    public const int FinatalStageTutorial = 3;
    
    #region Texts
    const string OPEN_THEME_ID = "interface_label_545";
    const string OPEN_CARD_ID = "interface_label_546";
    const string OPEN_THEME_NORLALIN_SAY = "common_speech_1002";
    const string OPEN_CARD_NORLALIN_SAY = "common_speech_1003";

    // Карточки
    const string CARDS_TITLE = "cardsapp_label_98";
    const string CARDS_BODY = "cardsapp_label_99";
    const string CARDS_TITLE_2 = "cardsapp_label_100";
    const string CARDS_BODY_2 = "cardsapp_label_101";
    
    // Тесты
    const string TESTS_TITLE = "cardsapp_label_102";
    const string TESTS_BODY = "cardsapp_label_103";
    const string TESTS_TITLE_2 = "cardsapp_label_104";
    const string TESTS_BODY_2 = "cardsapp_label_105";
    
    // Обновление
    const string UPDATE_TITLE = "cardsapp_label_106";
    const string UPDATE_BODY = "cardsapp_label_107";
    
    // Энергия
    const string ENERGY_TITLE = "cardsapp_label_108";
    const string ENERGY_BODY = "cardsapp_label_109";
    
    // Задание
    const string QUEST_TITLE = "cardsapp_label_110";
    const string QUEST_BODY = "cardsapp_label_111";
    
    // Урок
    private const string LESSON_BODY = "cardsapp_label_347";
    private const string LESSON_TITLE = "cardsapp_label_348";
    private const string LESSON_BODY_2 = "cardsapp_label_349";
    private const string LESSON_BODY_3 = "cardsapp_label_352";
    private const string LESSON_BODY_4 = "interface_label_655";
    #endregion

    #region Session time

    /// <summary>
    /// Measures play time since the last start or resume. It is null while paused, which makes the
    /// in-session reward check false.
    /// </summary>
    private Stopwatch sessionTime;
    
    #endregion

    #region Energy

    /// <summary>
    /// With a theme and saved energy below 150, returns how many theme locks the energy covers
    /// (energy / ThemeOneLockCost), otherwise the full lock count. Cards use 30 and CardOneLockCost
    /// the same way. Example with a ThemeOneLockCost of 50: 120 energy gives 120 / 50 = 2 by
    /// integer division, and 200 energy gives GetLocksCount.
    /// </summary>
    public int QuantityEnergyForUnlock(UsageEnergyType type)
    {
        return type == UsageEnergyType.UnlockTheme 
            ? SaveController.Instance.Energy < 150 
                ? SaveController.Instance.Energy / ThemeOneLockCost 
                : GetLocksCount
            : SaveController.Instance.Energy < 30
                ? SaveController.Instance.Energy / CardOneLockCost
                : GetLocksCount;
    }

    /// <summary>
    /// Bar units gained per second while RecoveryEnergy animates the bar toward the saved energy.
    /// </summary>
    private const float RECOVERY_ENERGY_COEFF = 20;
    //Единица траты энергии для открытия темы за 1 секунд
    private const float PAY_THEME_ENERGY_COEFF = 160;
    /// <summary>
    /// Bar units drained per second while PayForCard animates a 30-point card payment; at 45 per
    /// second this takes about two thirds of a second.
    /// </summary>
    private const float PAY_CARD_ENERGY_COEFF = 45;

    #endregion

    #region SilentNorlalin

    /// <summary>
    /// The unlock window has the NPC speak on the first show and then on every fifth show after it.
    /// </summary>
    private const int SILENT_NORLALIN_ABOUT_OPEN_CONTENT = 5;
    private int sayAboutOpenContent = 0;

    #endregion
    
    /// <summary>
    /// An empty tag asks about any theme: a test counts if it is in AvailableTests, is unblocked or
    /// has no used attempts, and has a tag matching an item id in the saved theme progress. A
    /// non-empty tag first needs an entry in TestsByTag. Then one of that tag's tests must pass the
    /// same block check and also be present in AvailableTests.
    /// </summary>
    bool TestsAvailable(string tag)
    {
        return string.IsNullOrEmpty(tag) ? TestsRepository.Instance.AvailableTests.Any(test => (TestController.Instance.NullAttemptsTest(test.Key) || !TestController.Instance.BlockedTest(test.Key)) && SaveController.Instance.GetGameDataFromSave.themsProgress.Any(key => test.Value.Tags.Contains(key.itemId))) 
            : TestsRepository.Instance.TestsByTag.ContainsKey(tag) && TestsRepository.Instance.TestsByTag[tag].Any(test => (TestController.Instance.NullAttemptsTest(test._id) || !TestController.Instance.BlockedTest(test._id)) && TestsRepository.Instance.AvailableTests.ContainsKey(test._id));
    }

    public bool DecksShowed => themeSelector.activeSelf;
    
    public int GetLessonElementsCountMax => cardsAppConfig.LessonElementsCountMax;
    
    public int GetLocksCount => cardsAppConfig.LocksCount;
    
    public int GetFinatalStageTutorial => cardsAppConfig.FinatalStageTutorial;
    
    public int GetEnergyDisplayedCountMax => cardsAppConfig.EnergyDisplayedCountMax;

    public int ThemeOneLockCost => cardsAppConfig.ThemeOneLockCost;

    public int CardOneLockCost => cardsAppConfig.CardOneLockCost;

    public Sprite BrokenVideo => brokenVideo;
    
    /// <summary>
    /// Initialize runs whether or not this object became the Instance.
    /// </summary>
    protected virtual void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        Initialize();
    }

    /// <summary>
    /// The canvas's sorting order is read after the config default is assigned, so the canvas value
    /// is the one kept.
    /// </summary>
    protected virtual void Initialize()
    {
        startLayerOrderEnergyBar = cardsAppConfig.EnergyCanvasLayerDefault;
        ResetRecordingSessionTime();
        StartRecordingSessionTime();
        GetStartLayerEnergyBar();
    }

    /// <summary>
    /// The bar maximum of 150 equals the theme unlock price, so a full bar is one theme. Link must
    /// run before ChangeEnergy so that reward events already reach this object.
    /// </summary>
    protected virtual void Start()
    {   
        EditorButsShow();
        energyBar.maxValue = 150;
        Link();
        ChangeEnergy(0);
        var sliderImage = energyBar.image;
        // Comet target is the bar position shifted by half the bar sprite's size on each axis.
        var posEnergy = new Vector3(energyBar.transform.position.x + sliderImage.sprite.bounds.size.x / 2, energyBar.transform.position.y + sliderImage.sprite.bounds.size.y / 2);
        Rewards.Instance.SetCometsTarget(posEnergy);
        // The callback given to the time check recomputes the test button notification across all
        // themes, without the bright effect.
        TimeChecker.CheckCorrectTimeOtherLink(() => { TestNotification(TestsAvailable(""), false); });
        ShduchenUpdateForgottenContent();
        MarketButtonEnable();
    }

    private void LateUpdate() => lateUpdateAction?.Invoke();

    /// <summary>
    /// Unity calls this with true when the app is sent to the background and with false when it
    /// returns.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus) => WhenShowOrHideGame(pauseStatus);

    /// <summary>
    /// Must remove exactly the handlers added in Link; otherwise the events would keep calling into
    /// a disabled object.
    /// </summary>
    protected virtual void OnDisable()
    {
        Rewards.Instance.OnEndRewardAnim -= ChangeEnergy;
        Rewards.Instance.OnEndRewardAnim -= ShowEffectAfterMoveEnergy;
        TestView.Instance.showTestView -= ShowButtons;
        TimeChecker.UpdatedTime -= ShduchenUpdateForgottenContent;
        TimeChecker.UpdatedTime -= MarketButtonEnable;
    }

    private void OnDestroy()
    {
    }

    protected virtual void Link()
    {
        Rewards.Instance.OnEndRewardAnim += ChangeEnergy;
        Rewards.Instance.OnEndRewardAnim += ShowEffectAfterMoveEnergy;
        TestView.Instance.showTestView += ShowButtons;
        TimeChecker.UpdatedTime += ShduchenUpdateForgottenContent;
        TimeChecker.UpdatedTime += MarketButtonEnable;
    }

    protected void GetStartLayerEnergyBar()
    {
        startLayerOrderEnergyBar = energyBarCanvas.sortingOrder;
    }
    
    /// <summary>
    /// On pause the stopwatch is dropped and the server time is saved as the session end, and saves
    /// are uploaded. Then the card, test, daily-quest and energy reminders are scheduled. On resume
    /// the non-lesson reminders are cancelled, timing restarts, and energy for the time away is
    /// granted.
    /// </summary>
    private void WhenShowOrHideGame(bool pauseStatus)
    {
        if (pauseStatus)
        {
            ResetRecordingSessionTime();
            SaveController.Instance.GetGameDataFromSave.SetSessionTime(TimeChecker.LastTimeFromServer.ToString("MM/dd/yyyy hh:mm:ss tt",
                CultureInfo.InvariantCulture));
            
            SettingsController.Instance.SaveAndUploadSavesSettings();
            
            CreateNotificationForCards();
            CreateNotificationForTests();
            CreateNotificationForDailyQuests();
            CreateNotificationForEnergy();
        }
        else
        {
            MobileNotificationController.Instance.CancelAllNotLessonNotifications();
            StartRecordingSessionTime();
            CheckEnergyRewardAfterReturn();
        }
    }
    
    #region NotificationsCreator

    /// <summary>
    /// Reminds about the test that unblocks soonest. The gap is measured on server time and then
    /// added to the device clock, so the alert fires after the same interval whatever the device
    /// clock says.
    /// </summary>
    public void CreateNotificationForTests()
    {
        if (TestController.Instance.TestsWithUsedAttempt.Count > 0)
        {
            // Keeps only unblock times still in the future; tests already unblocked need no
            // reminder.
            var availableTests = TestController.Instance.TestsWithUsedAttempt.Values.Select(value => value.unBlockTime).Where(time => time > TimeChecker.LastTimeFromServerWithTicks).ToList();
            if (!availableTests.Any())
                return;
            
            // Title and body are picked independently, so any of the four pairings can appear.
            string title = new[] { TESTS_TITLE, TESTS_TITLE_2 }.GetRandomElement();
            string body = new[] { TESTS_BODY, TESTS_BODY_2 }.GetRandomElement();

            var minTime = availableTests.Min();
            System.TimeSpan testAvailableTime = minTime.Subtract(TimeChecker.LastTimeFromServerWithTicks);
                
            MobileNotificationController.Instance.CreateNotification(LanguageControl.languagecontrol.GetbyIndex(title), 
                LanguageControl.languagecontrol.GetbyIndex(body),
                DateTime.Now.Add(testAvailableTime), NotificationType.TestAvailable);
        }
    }

    /// <summary>
    /// Input is clamped to at most 5 listenings before looking up the hour count. The TimeSpan
    /// arguments are days, hours, minutes, seconds and milliseconds, so the result is that many
    /// whole hours.
    /// </summary>
    public TimeSpan ForgottenCardsTime(int quantity)
    {
        if (quantity > 5)
            quantity = 5;

        int hour = SaveController.AnkiMemberOfSequence(quantity, SaveController.AnkiForgottenType.Cards);
        TimeSpan returnValue = new TimeSpan(0, hour, 0, 0, 0);

        return returnValue;
    }

    /// <summary>
    /// Each saved card's forgetting time is its last listening time plus the interval for its
    /// listening count. Only future times are kept, and the earliest one is scheduled.
    /// </summary>
    private void CreateNotificationForCards()
    {
        if(SaveController.Instance.GameDataContainer.Cards.Count > 0)
        {
            var cards = SaveController.Instance.GameDataContainer.Cards.Select(value => DateTime.ParseExact(value.listeningDateTime, "MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).Add(ForgottenCardsTime(value.listeningCount))).Where(time => time > TimeChecker.LastTimeFromServerWithTicks).ToList();
            
            if (!cards.Any())
                return;
            
            DateTime minTime = cards.Min();
            
            // No card reminder is created unless the earliest forgetting time is later than
            // TimeChecker.customDateTimeForControl.
            if (minTime > TimeChecker.customDateTimeForControl)
            {
                string title = new[] { CARDS_TITLE, CARDS_TITLE_2 }.GetRandomElement();
                string body = new[] { CARDS_BODY, CARDS_BODY_2 }.GetRandomElement();
                System.TimeSpan cardsForgottenTime = minTime.Subtract(TimeChecker.LastTimeFromServerWithTicks);
                
                MobileNotificationController.Instance.CreateNotification(LanguageControl.languagecontrol.GetbyIndex(title), 
                    LanguageControl.languagecontrol.GetbyIndex(body),
                     DateTime.Now.Add(cardsForgottenTime), NotificationType.CardForgotten);
            }
        }
    }
    
    /// <summary>
    /// Skipped when the current time is not confirmed as correct, because quest cooldowns are
    /// measured against server time.
    /// </summary>
    private void CreateNotificationForDailyQuests()
    {
        if (!TimeChecker.CurrentTimeCorrect)
            return;

        // The quest cooldown is read as minutes: the TimeSpan is built with zero days, zero hours
        // and coolDown minutes.
        var dailyQuests = SaveController.Instance.GetGameDataFromSave.dailyQuests.Select(quest => DateTime.ParseExact(quest.receivedQuestTime, "MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).Add(new TimeSpan(0, 0, quest.coolDown, 0, 0))).Where(time => time > TimeChecker.LastTimeFromServerWithTicks).ToList();
            
        if (!dailyQuests.Any())
            return;
            
        var minTime = dailyQuests.Min();
        System.TimeSpan questAvailableTime = minTime.Subtract(TimeChecker.LastTimeFromServerWithTicks);
                
        MobileNotificationController.Instance.CreateNotification(LanguageControl.languagecontrol.GetbyIndex(QUEST_TITLE), 
            LanguageControl.languagecontrol.GetbyIndex(QUEST_BODY),
            DateTime.Now.Add(questAvailableTime), NotificationType.DailyQuest);
    }
    
    /// <summary>
    /// Always scheduled on pause, for 15 hours and 1 minute from now (days, hours, minutes,
    /// seconds, milliseconds).
    /// </summary>
    private void CreateNotificationForEnergy()
    {
        MobileNotificationController.Instance.CreateNotification(LanguageControl.languagecontrol.GetbyIndex(ENERGY_TITLE), 
            LanguageControl.languagecontrol.GetbyIndex(ENERGY_BODY),
            DateTime.Now.Add(new TimeSpan(0, 15, 1, 0, 0)), NotificationType.EnergyReceived);
    }
    
    #endregion
    
    #region LessonNotificationCreator

    /// <summary>
    /// Schedules one reminder per future lesson, 15 minutes before it starts. If that point has
    /// already passed, the text shows the minutes left and the alert fires 3 seconds from now.
    /// Example: a lesson 10 minutes away gives a reminder time in the past, so the message says 10
    /// and fires almost at once.
    /// </summary>
    public void CreateNotificationForLesson()
    {
        // Lesson times are compared in the local zone, so the server UTC time is converted first.
        var now = TimeChecker.ConvertUtcTimeToLocalZone(TimeChecker.LastTimeFromServerWithTicks);
        var lessons = PupilsManager.Instance.RelevantLessonData.Where(data => data.Data.time > now);
        foreach (var lesson in lessons)
        {
            var reminderTime = lesson.Data.time.Subtract(new TimeSpan(0, 0, 15, 0, 0));
            MobileNotificationController.Instance.CreateNotification(LanguageControl.languagecontrol.GetbyIndex(LESSON_TITLE),
                LanguageControl.languagecontrol.GetbyIndex(LESSON_BODY) + " " + (reminderTime > now? 15 : lesson.Data.time.Subtract(now).Minutes).ToString()
                                                                        + " " + LanguageControl.languagecontrol.GetbyIndex(LESSON_BODY_2) + " " + lesson.Data.label
                                                                        + " " + LanguageControl.languagecontrol.GetbyIndex(LESSON_BODY_3) + " " + lesson.Data.class_name
                                                                        + " " + LanguageControl.languagecontrol.GetbyIndex(LESSON_BODY_4) + " "  + lesson.Data.name,
                reminderTime > now ? reminderTime : DateTime.Now.Add(new TimeSpan(0,0,0,3,0)), NotificationType.LessonStart);
        }
    }

    /// <summary>
    /// Cancels first so that a rebuild does not leave duplicate lesson reminders.
    /// </summary>
    public void RebuildLessonNotification()
    {
        MobileNotificationController.Instance.CancelAllLessonNotification();
        CreateNotificationForLesson();
    }

    #endregion

    #region RefreshableGameData

    /// <summary>
    /// Runs from Start and on every TimeChecker.UpdatedTime. Checks for the hourly session reward
    /// first. Card forgetting and daily quests need a confirmed time, and forgotten cards are
    /// checked only past the configured stage. Forgotten tests are checked regardless, and
    /// everything is saved at the end.
    /// </summary>
    public void ShduchenUpdateForgottenContent()
    {
        CheckEnergyRewardInSession();
        
        if (TimeChecker.CurrentTimeCorrect)
        {
            if (SaveController.Instance.GameDataContainer.GetGameData(VersionController.Instance.productForForgottenCards).stage >
                VersionController.Instance.stageForForgottenCards)
            {
                CardsViewBase.Instance.CheckForgottenCards(TimeChecker.LastTimeFromServerWithTicks);
            }

            QuestController.Instance.CheckStartDailyQuest(TimeChecker.LastTimeFromServerWithTicks);
        }
        
        TestController.Instance.CheckForgottenTests();
        
        SaveController.Instance.SaveObject();
    }

    #endregion

    #region EnergyReward
    
    /// <summary>
    /// Grants one energy per whole hour between the saved session end and the server time, capped
    /// at 15. Example: 3.7 hours gives 3, 20 hours gives 15, and 40 minutes gives nothing. Clearing
    /// the saved time afterwards keeps a later resume from paying out the same gap again.
    /// </summary>
    public void CheckEnergyRewardAfterReturn()
    {
        if(string.IsNullOrEmpty(SaveController.Instance.GetGameDataFromSave.lastSessionTime))
            return;
        
        DateTime saveTime = DateTime.ParseExact(SaveController.Instance.GetGameDataFromSave.lastSessionTime,
                "MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);

        // Gives up while either time is not later than TimeChecker.customDateTimeForControl; the
        // saved session time is then left in place.
        if (saveTime < TimeChecker.customDateTimeForControl || TimeChecker.LastTimeFromServer < TimeChecker.customDateTimeForControl)
        {
            return;
        }

        // The value holds hours, not seconds; it is truncated to an int only when it is passed on.
        var seconds = TimeChecker.LastTimeFromServer.Subtract(saveTime).TotalHours;
        
        if (seconds >= 1)
        {
            Rewards.Instance.EnergyRewardShow(seconds > 15 ? 15 : (int)seconds, EnergyRewardType.OtherSources);
        }

        SaveController.Instance.GetGameDataFromSave.SetSessionTime("");
    }
    
    //Каждый час сессии даст +1ку
    private void CheckEnergyRewardInSession()
    {
        // The reward is paid once per hour, and the stopwatch restarts afterwards. Extra time
        // beyond the hour is lost, and checks happen only when this method is called.
        if (sessionTime?.Elapsed >= TimeChecker.oneHours)
        {
            Rewards.Instance.EnergyRewardShow(1 , EnergyRewardType.OtherSources);
            ResetRecordingSessionTime();
            StartRecordingSessionTime();
        }
    }
    #endregion

    #region SessionTime

    public void StartRecordingSessionTime()
    {
        sessionTime = Stopwatch.StartNew();
    }

    public void ResetRecordingSessionTime()
    {
        sessionTime = null;
    }

    #endregion

    #region Energy
    
    /// <summary>
    /// Raises the bar by 20 units per second. It snaps to the saved energy, and stops, once that
    /// value is reached or the bar reaches 15.
    /// </summary>
    public void RecoveryEnergy()
    {
        lateUpdateAction = () =>
        {
            energyBar.value += RECOVERY_ENERGY_COEFF * Time.deltaTime;
            if (SaveController.Instance.Energy <= energyBar.value || energyBar.value >= 15)
            {
                energyBar.value = SaveController.Instance.Energy;
                lateUpdateAction = null;
            }
        };
    }
    
    /// <summary>
    /// Only runs when the bar shows at least 150. It drains 160 units per second down to zero, so a
    /// full bar empties in just under a second.
    /// </summary>
    public void PayForTheme()
    {
        if (energyBar.value >= 150)
            lateUpdateAction = () =>
            {
                    energyBar.value -= PAY_THEME_ENERGY_COEFF * Time.deltaTime;
                    if (energyBar.value <= 0)
                    {
                        energyBar.value = 0;
                        lateUpdateAction = null;
                    }
            };
    }
    
    /// <summary>
    /// The target is fixed when the call is made: a bar at 100 drains toward 70. The animation
    /// stops at the first frame at or below the target, without snapping to it.
    /// </summary>
    public void PayForCard()
    {
        if (energyBar.value >= 30)
        {
            var target = energyBar.value - 30;
            lateUpdateAction = () =>
            {
                    energyBar.value -= PAY_CARD_ENERGY_COEFF * Time.deltaTime;
                    if (target >= energyBar.value)
                    {
                        lateUpdateAction = null;
                    }
            };
        }
    }
    
    /// <summary>
    /// Restarts the recovery animation and writes the saved energy as text, capped at the display
    /// maximum. Example with a display maximum of 99: 120 energy shows "99".
    /// </summary>
    private void ChangeEnergy(int amount)
    {
        RecoveryEnergy();
        var energy = SaveController.Instance.Energy;
        energyText.text = energy > GetEnergyDisplayedCountMax ? GetEnergyDisplayedCountMax.ToString(CultureInfo.InvariantCulture) : energy.ToString(CultureInfo.InvariantCulture);
    }

    #endregion

    #region ShowButtons

    public void SetActiveDecks(bool show)
    {
        themeSelector.SetActive(show);
    }
    
    /// <summary>
    /// Switching to a theme hides the deck selector and swaps the background. A non-empty theme
    /// name is also logged as an "In" event.
    /// </summary>
    public void ShowTheme(string theme)
    {
        SetActiveDecks(false);
        ShowButtons(true);
        ChangeBackground(false);
        if (!string.IsNullOrEmpty(theme))
            EventProcessor.Instance.AddEvent(UserEventType.EventType.In, "Theme_" + theme);
    }

    public virtual void ExitTheme()
    {
        ShowButtons(false);
        SetActiveDecks(true);
        ChangeBackground(true);
        ExitThemeNotification(false, false);
    }

    /// <summary>
    /// The two backgrounds are mutually exclusive: true shows the deck background, false shows the
    /// theme one.
    /// </summary>
    protected void ChangeBackground(bool state)
    {
        backGround.SetActive(state);
        backGroundTargetTheme.SetActive(!state);
    }

    public void SetActiveBlockedWindow(bool active)
    {
        if (blockedWindow != null)
        {
            blockedWindow.SetActive(active);
        }
    }
    
    //Разблокировать тему
    public void UnlockTheme(string theme)
    {
        if (SaveController.Instance.GetGameDataFromSave.GetThemeProgress(theme) >= 0)
        {
            return;
        }
        
        if (!Rewards.Instance.ConsumeEnergy(150))
        {
            return;
        }

        SaveController.Instance.GameDataContainer.UnlockTheme(theme);
        SettingsController.Instance.SaveAndUploadSavesSettings();
        
        EventProcessor.Instance.AddEvent(UserEventType.EventType.ConsumeEnergy, ManagerEnergy.Theme + "_" + theme,
            new EnergyEventDetails(EnergyEventDetails.EnergyOccasion.UnLockTheme, theme, -150, SaveController.Instance.Energy));
    }
    
    /// <summary>
    /// Unlike themes, this has no already-unlocked check here. Energy is charged first, and only a
    /// successful charge notifies quests, saves the card and logs the event.
    /// </summary>
    public void UnlockCard(FactCard factCard)
    {
        if (!Rewards.Instance.ConsumeEnergy(30))
        {
            return;
        }
        
        Quest.OnSomethingUnlocked(factCard._id);
        
        FactsController.Instance.AddCardToSave(factCard);
        
        SettingsController.Instance.SaveAndUploadSavesSettings();
        
        EventProcessor.Instance.AddEvent(UserEventType.EventType.ConsumeEnergy, ManagerEnergy.Card + "_" + factCard._id,
            new EnergyEventDetails(EnergyEventDetails.EnergyOccasion.UnLockFact, factCard._id, -30, SaveController.Instance.Energy));
    }
    
    /// <summary>
    /// The hint hides itself 4 seconds later through Invoke; calling again schedules another hide.
    /// </summary>
    public void ShowTestsHint()
    {
        buttonTestHint.SetActive(true);
        buttonTestHint.ForcedShow();
        Invoke(nameof(HideTestsHint), 4);
    }

    private void HideTestsHint()
    {
        buttonTestHint.DisableHint();
    }

    #endregion

    #region Purchases
    
    public void PurchaseEnergyPack(int quantity)
    {
        CardsAppPurchaseController.Instance.BuyEnergy(quantity);
    }
    #endregion
    
    #region EnergyBar
    /// <summary>
    /// Called by the reward animation's end event. Zero or negative amounts show nothing. Otherwise
    /// the bar pulses, the shine plays and "+ N" is shown, and the coroutine removes them later.
    /// </summary>
    public void ShowEffectAfterMoveEnergy(int amount)
    {
        if (amount <= 0)
            return;
        var energy = SaveController.Instance.Energy;
        energyBarAnimator.SetBool(ScaleBar, true);
        SetSpeedShine(energy, amount);
        shineEnergyBar.SetActive(true);
        howMuchAddEnergy.gameObject.SetActive(true);
        howMuchAddEnergy.text = "+ " + amount;
        StartCoroutine(AddEnergyTextDisable());
    }
    
    /// <summary>
    /// The back-to-themes button is only changed while the decks are hidden, and it stays off while
    /// tests are shown.
    /// </summary>
    public virtual void ShowButtons(bool show)
    {
        if (!DecksShowed)
            SetActiveBackToThemesBut(show && !TestView.Instance.TestsIsShowed);

        emptyObjRightTop.SetActive(!TestView.Instance.TestsIsShowed && !ThemeViewController.Instance.PurchaseWindowShow);
        TestsButtonsControl();
        slideShowButton.SetActive(!TestView.Instance.TestsIsShowed);
    }

    public void SetActiveBackToThemesBut(bool show)
    {
        backToThemes.SetActive(show);
    }

    public void ShowCompleteAllLessonsMarker(bool complete)
    {
        goToLessonCompleteMarker.SetActive(complete);
    }
    
    /// <summary>
    /// A single availability result drives all three controls. The normal button is clickable and
    /// its notification is shown when a test is available; otherwise the disabled-looking button is
    /// shown instead.
    /// </summary>
    public virtual void TestsButtonsControl()
    {
        var testAvailable = TestsAvailable(ThemeViewController.Instance.CurrentTheme);
        testButton.gameObject.SetActive(!TestView.Instance.TestsIsShowed);
        testButton.interactable = testAvailable;
        testDisableButton.gameObject.SetActive(!testAvailable);
        testButtonNotification.gameObject.SetActive(testAvailable);
    }

    /// <summary>
    /// A layer of -100 means "compute it". The bar takes its normal layer when no lesson is playing
    /// and it is either requested or tests are shown, and layer 0 otherwise. Any other layer is
    /// used as given.
    /// </summary>
    public virtual void StateEnergyBarCanvas(bool show, int layer = -100)
    {
        //Отрабатывает в любом случае если слой перешел в активный слой, иначе включение бара перенаправить.
        energyBarCanvas.sortingOrder = layer == -100 
            ? LessonPlayerController.PlayingLesson == null && (show || TestView.Instance.TestsIsShowed) ? startLayerOrderEnergyBar : 0 
            : layer;
    }
    /// <summary>
    /// Uses realtime waits: the pulse stops after 2.5 s and the text and shine hide 3 s after that,
    /// 5.5 s in all.
    /// </summary>
    private IEnumerator AddEnergyTextDisable()
    {
        yield return new CustomWaitForSecondsRealtime(2.5f); 
        energyBarAnimator.SetBool(ScaleBar, false);
        yield return new CustomWaitForSecondsRealtime(3f); 
        howMuchAddEnergy.gameObject.SetActive(false);
        shineEnergyBar.SetActive(false);
    }

    /// <summary>
    /// The true argument makes the 1000 ms delay ignore Time.timeScale, so the empty-bar flash ends
    /// even while the game is paused.
    /// </summary>
    public async void ShowEmptyBarAnim()
    {
        energyBarAnimator.SetBool(EmptyBar, true);
        await UniTask.Delay(1000, true);
        energyBarAnimator.SetBool(EmptyBar, false);
    }
    /// <summary>
    /// The shine starts at once when energy is above 30 and stayed positive before the reward;
    /// otherwise its start is delayed by 1.5.
    /// </summary>
    private void SetSpeedShine(int energy, int amountEnergy)
    {
        var shapeModul = shineEnergyBar.GetComponent<ParticleSystem>().main;
        shapeModul.startDelayMultiplier = energy > 30 && energy - amountEnergy > 0 ? 0 : 1.5f;
    }
    #endregion
    
    #region Buttons Controllers

    public void SlideShowFirstRandomFact()
    {
        SetActiveDecksAndThemeWindow(false);
        FactGUICards.Instance.StartSlideShow();
    }

    public void OpenMap()
    {
        SetActiveDecksAndThemeWindow(false);
        TestMapController.Instance.OpenMap(0);
    }

    public void MapAfterNorlalinStory()
    {
        TestMapController.Instance.AfterNorlalinStory();
    }
    
    public void ShowGiftMarker(bool show) => marketButtonGiftMarker.gameObject.SetActive(show);

    /// <summary>
    /// The market can be used only when the time is confirmed; otherwise the no-internet marker is
    /// shown and the gift marker is hidden.
    /// </summary>
    public void MarketButtonEnable()
    {
        var activeButton = TimeChecker.CurrentTimeCorrect;
        marketButtonGiftMarker.enabled = activeButton;
        marketButton.interactable = activeButton;
        noInternetMarker.SetActive(!activeButton);
    }
    
    #endregion

    #region UnlockWindow

    /// <summary>
    /// Listeners are removed first so that repeated opens do not stack callbacks; the confirm
    /// button runs the caller's action and then closes the window. The price text shows 150 or 30,
    /// the same amounts UnlockTheme and UnlockCard charge. Hiding silences every NPC.
    /// </summary>
    public void SetActiveUnlockConfirm(bool show, bool openTheme, Sprite elementImage, Action onClick)
    {
        confirmUnlock.SetActive(show);
        unLockElement.sprite = elementImage;
        confirmUnLock.onClick.RemoveAllListeners();
        confirmUnLock.onClick.AddListener(() =>
        {
            onClick?.Invoke();
            HideConfirmWindow();
        });
        confirmButText.text = LanguageControl.languagecontrol.GetbyIndex(openTheme ? OPEN_THEME_ID : OPEN_CARD_ID);
        unlockPrice.text = openTheme ? 150.ToString() : 30.ToString();

        if (show)
        {
            ShowExtraBalloonsUnLock(openTheme);

            // The counter runs 0 to 4 and wraps at 5, so the NPC speaks on the 1st, 6th, 11th show
            // and so on.
            if (sayAboutOpenContent == 0)
                QuestController.GetNPC("norlalin").Say(openTheme ? OPEN_THEME_NORLALIN_SAY : OPEN_CARD_NORLALIN_SAY, null, null, null);
            
            sayAboutOpenContent++;

            if (sayAboutOpenContent == SILENT_NORLALIN_ABOUT_OPEN_CONTENT)
                sayAboutOpenContent = 0;
        }
        else
            QuestController.ShutUpEveryoneNPC();
    }

    /// <summary>
    /// Needs at least three balloons; indexes 1 and 2 are shown only for themes, and index 0 is
    /// left unchanged.
    /// </summary>
    private void ShowExtraBalloonsUnLock(bool openTheme)
    {
        energyBalloons[1].SetActive(openTheme);
        energyBalloons[2].SetActive(openTheme);
    }

    /// <summary>
    /// Goes through the same setup as opening, with a null sprite and a null action, so the
    /// listener it installs does nothing until the next real open.
    /// </summary>
    public void HideConfirmWindow()
    {
        SetActiveUnlockConfirm(false, true, null, null);
    }

    #endregion

    #region Show Elements
    
    public virtual void HideCurrentAnyPicturesView(bool hide = true)
    {
        LessonPlayerController.Instance.HidePlayerUI(hide);
    }

    /// <summary>
    /// Showing is refused while the test map is open. When a theme is current, its card window is
    /// toggled, with card images refreshed on show; otherwise the deck selector is toggled. The
    /// energy bar layer follows in both cases.
    /// </summary>
    public virtual void SetActiveDecksAndThemeWindow(bool show)
    {
        if (show && TestMapController.Instance.MapShowed)
            return;

        if (!string.IsNullOrEmpty(ThemeViewController.Instance.CurrentTheme))
        {
            if (show)
                CardsViewBase.Instance.SetImageForCurrentViewCards();

            CardsViewBase.Instance.SetSpeedAnimationsCards(show);
            CardsViewBase.Instance.SetActiveThemeWindow(show);
        }
        else
        {
            SetActiveDecks(show);
        }
        
        StateEnergyBarCanvas(show);
    }

    #endregion

    #region NotificationsEffect

    /// <summary>
    /// A show request is ignored while the effect is already showing, but a hide always goes
    /// through. The "Artifact" sound plays only if the effect object is already active.
    /// </summary>
    private void ShowNotificationsFabric(NotificationEffectData effect, bool show, bool withBrightEffect)
    {
        if(effect.NotificationShowed && show)
            return;
        
        if (show)
        {
            if (withBrightEffect)
            {
                if(effect.gameObject.activeSelf)
                    AudioManager.instance.Play("Artifact");
                
                effect.BrightEffectShow();
            }
            else
                effect.SoftEffectShow();
        }
        else
            effect.HideAllEffects();
    }
    
    public virtual void TestNotification(bool show, bool withBrightEffect) => ShowNotificationsFabric(testButtonNotification, show, withBrightEffect);
    
    public void ExitThemeNotification(bool show, bool withBrightEffect) => ShowNotificationsFabric(backButtonNotification, show, withBrightEffect);
    
    public void NextDeckPageNotification(bool show, bool withBrightEffect) => ShowNotificationsFabric(nextButtonDecksNotification, show, withBrightEffect);
    
    public void PrevDeckPageNotification(bool show, bool withBrightEffect) => ShowNotificationsFabric(prevButtonDecksNotification, show, withBrightEffect);
    
    public void NextCardsPageNotification(bool show, bool withBrightEffect) => ShowNotificationsFabric(nextButtonCardsNotification, show, withBrightEffect);
    
    public void PrevCardsPageNotification(bool show, bool withBrightEffect) => ShowNotificationsFabric(prevButtonCardsNotification, show, withBrightEffect);

    public void LessonButtonNotification(bool show, bool withBrightEffect) => ShowNotificationsFabric(lessonButtonNotification, show, withBrightEffect);

    

    #endregion

    #region EditorButs

    /// <summary>
    /// The editor toolbox and the scene toggle appear only in editor builds, and the toggle starts
    /// from the saved setting.
    /// </summary>
    private void EditorButsShow()
    {
        toolBoxEditor.SetActive(VersionController.Instance.EditorVersion);
        changeQuestScene.gameObject.SetActive(VersionController.Instance.EditorVersion);
        changeQuestScene.isOn = SettingsController.Instance.WorkingWithEditorScene;
    }

    /// <summary>
    /// Blocked tests are cleared before the save is reset. Facts and tests are then rebuilt from
    /// the fresh save, quests are cleared before the stage changes, and the result is uploaded
    /// before the theme view closes.
    /// </summary>
    public void RestartSave()
    {
        TestController.Instance.ClearBlockedTests();
        SaveController.Instance.RestartSave();
        FactsController.Instance.RebuildFactsCardsApp();
        TestsRepository.Instance.RebuildTests();
        QuestController.Instance.ClearQuests();
        QuestController.Instance.ChangeStage();
        SettingsController.Instance.SaveAndUploadSavesSettings();
        ThemeViewController.Instance.Hide();
    }

    public void RestartGame()
    {
        AudioManager.ClickSound();
        GameMainControl.OutInPreloader();
    }

    /// <summary>
    /// The scene setting is switched and the scene data refreshed before the save restart, so the
    /// rebuilt data belongs to the newly chosen scene.
    /// </summary>
    public void ChangeQuestScene()
    {
        SettingsController.Instance.SwitchMainEditorQuestScene(changeQuestScene.isOn);
        SceneControllersContainer.Instance.UpdateActualSceneData();
        RestartSave();
    }

    /// <summary>
    /// Editor tool: plays the reward flow for 150 energy, a full bar.
    /// </summary>
    public void OnClickAddEnergy()
    {
        AudioManager.ClickSound();
        Rewards.Instance.EnergyRewardShow(150, EnergyRewardType.None);
    }

    /// <summary>
    /// Does nothing unless an NPC is currently talking.
    /// </summary>
    public void OnClickSkipSpeech()
    {
        var talking = QuestController.GetTalkingNPC();

        if (talking.npcTalking)
            talking.npc.SkipSpeech_OnlyForEditorVersion();
    }
    
    public void ClickSound()
    {
        AudioManager.ClickSound();
    }

    #endregion
    
    #region ExtractFirstFrame

    public bool ProcessExtractFirstFrame { get; protected set; }
    
    /// <summary>
    /// The lambda reads ProcessExtractFirstFrame afresh on each check, so the wait sees changes
    /// made after it starts.
    /// </summary>
    public async UniTask WaitUnBlockedPlayer() 
        => await WaitExtractFirstFrameExecutor.WaitUnBlockedPlayer(() => ProcessExtractFirstFrame);

    #endregion
}
