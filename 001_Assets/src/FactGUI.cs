/*
 * Shows a fact in a window: picture, text, speech and optional sound. It can show one fact on
 * request, run a slideshow that walks through the available cards, or play an exercise fact as a
 * timed sequence of slides. Show and StartSlideShow set the shared Fact, pick a player object by
 * fact type, and pick a hider object that decides what Hide does. When a fact ends, Hide goes
 * through the hider to ExecuteCallbackAfterFact, which fires callBackAfterFact; each show
 * subscribes a handler there that removes itself once it has run. Exercise slides run as nested
 * coroutines that fade the picture, drive the progress bar and wait on speech lengths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using System.Globalization;
using Assets.Scripts.Quests;
using Unity.VectorGraphics;
using UniRx.Async;

public class FactGUI : MonoBehaviour {
    /// <summary>
    /// Singleton set in Awake; a later instance replaces it only when PreloaderContent.outOfAccount
    /// is set.
    /// </summary>
    public static FactGUI Instance { get; protected set; }

    /// <summary>
    /// Fade-out time of the picture in seconds; PlaySlide also subtracts it from a silent slide's
    /// time.
    /// </summary>
    [SerializeField] protected float svgHideTime = 1f;
    [SerializeField] protected float svgShowTime = .5f;

    [SerializeField] protected SVGImage svgImage;
    [SerializeField] protected GameObject window;
    [SerializeField] protected Text text;
    [SerializeField] protected FillAmountImageBar exerciseProgressBar;
    [SerializeField] protected Text exerciseFactCounter;

    /// <summary>
    /// Fact currently on screen; ChooseFactPleer, the exercise coroutines and PlaySound all read
    /// it.
    /// </summary>
    public Fact Fact { get; protected set; }

    public const string SLIDESHOW_LOCATION_EVENT = "SlideshowFacts";
    /// <summary>
    /// Used as both the starting chance and the step added after each miss in PlaySilentSlides.
    /// </summary>
    private const float START_EXTRA_SPEECH_CHANCE = 0.05f;  // Initial chance of starting an extra speech in slides spelling mode
    private const string CLICK_SOUND_NAME = "Click";
    private const string SPEECH_ON_YOUR_OWN = "facts_speech_1060";

    protected const string FINISH_EXERCISE_FACT_SPEECHES = "exerciseDone";
    protected const string EXERCISE_REPEAT_SPEECHES = "exerciseRepeat";

    protected const string EXERCISE_SLIDES_RANDOM = "random";                                 // For Exercise
    protected const string EXERCISE_SLIDES_IGNORE_REPETITIONS = "ignoreRepetitions";          // For SlidesSpelling
    /// <summary>
    /// Milliseconds during which OnClickHide and Replay are ignored after a fact starts or replays.
    /// </summary>
    protected const int COOLDOWN = 600; // milisec
    /// <summary>
    /// Chosen by ChooseFactPleer from Fact.type; Replay and the hide methods stop it.
    /// </summary>
    protected IFactPleer currentPleer;
    /// <summary>
    /// Decides whether Hide closes the window (simple mode) or only stops playback and fires the
    /// callback (slideshow).
    /// </summary>
    protected IHidderElementAfterSpeech currentHidder;
    /// <summary>
    /// NPC name from the last PlaySpeech call; StopSayingNPC and ChooseNPC read it.
    /// </summary>
    protected string talkingNPC;
    protected bool coolDownClick;
    protected Color IconColor {
        get => svgImage.color;
        set => svgImage.color = value;
    }
    protected Coroutine playPictureAnimationCoroutine;

    /// <summary>
    /// Multicast hook fired by ExecuteCallbackAfterFact; each show adds a one-shot handler that
    /// unsubscribes itself.
    /// </summary>
    public Action<FactListenData> callBackAfterFact;

    public struct FactListenData {
        public bool fullListen;
        public Fact fact;

        public FactListenData(bool fullListen, Fact fact) {
            this.fullListen = fullListen;
            this.fact = fact;
        }
    }

    public bool FactShowed => window.activeSelf;

    /// <summary>
    /// Keeps the first instance; a later one destroys its own GameObject unless
    /// PreloaderContent.outOfAccount is set, in which case the newest instance takes over Instance.
    /// </summary>
    protected virtual void Awake() {
        if (Instance == null) {
            Instance = this;
        } else if (!PreloaderContent.outOfAccount) {
            Destroy(this.gameObject);
            return;
        } else {
            Instance = this;
        }
    }

    /// <summary>
    /// The picture stays disabled until TryGetAndPutImage loads a sprite. All sounds except the
    /// click are muted while the window is open. Any current quest line is skipped, and its
    /// callback is kept to be told later whether the fact was fully heard.
    /// </summary>
    public virtual void Show(Fact fact, Action<FactListenData> callback) {
        Fact = fact;
        svgImage.enabled = false;
        AudioManager.instance.MuteAllSoundsWithExcepted(true, new[] { CLICK_SOUND_NAME });
        SetActiveFactWindow(true);
        QuestController.Instance.SkipCurrentSayWithCallback(out var sayCallback, true);
        Action<FactListenData> onFactListened = null;
        // ListenCardsQuest is completed only outside a lesson. The handler removes itself, so a
        // later fact does not call this callback again.
        onFactListened = (factListenData) => {
            if (LessonPlayerController.PlayingLesson == null) {
                QuestController.Instance.ExecuteInRunningQuests<ListenCardsQuest>((quest) => quest.Complete(factListenData));
            }
            callback?.Invoke(factListenData);
            sayCallback?.Invoke(factListenData.fullListen);
            callBackAfterFact -= onFactListened;
        };
        callBackAfterFact += onFactListened;

        ChooseFactPleer();
        currentHidder = new HidderFactSimpleMode(this);
        // Starts the click cooldown before playback, so an immediate tap on hide or replay is
        // ignored for 600 ms.
        CoolDownClick();
        currentPleer.PlayFact(fact);
    }

    /// <summary>
    /// The view position is ignored here; overrides can use it.
    /// </summary>
    public virtual void Show(Fact fact, Action<FactListenData> callback, int factPositionInView) {
        Show(fact, callback);
    }

    /// <summary>
    /// Plays one card and, through its handler, chains to the next. A partial listen ends the
    /// slideshow. A full listen marks the card Listened and reloads it in the theme view. The
    /// slideshow ends if a forgotten card was heard (which also grants an energy reward) or if the
    /// running quest list changed. Otherwise it moves to the next index and calls itself again.
    /// </summary>
    private void ShowFactInSlideShow(List<CardsData> cardsList, int cardIndex, Action<bool> sayCallback) {
        Fact = FactsController.Instance.GetFactCardById(cardsList[cardIndex]._id);
        FactEventDetails factEventDetails = new FactEventDetails(Fact._id);
        Action<FactListenData> onFactListened = null;
        onFactListened = (factListenData) => {
            if (!factListenData.fullListen) {
                sayCallback?.Invoke(true);
                factEventDetails.SeenFact();
                ClearAndCloseGUI();
                AudioManager.ClickSound();
            } else {
                // Snapshot of running quest ids. Any difference after completing ListenCardsQuest,
                // in contents or order, counts as quests completed.
                List<string> questIdsBefore = QuestController.Instance.RunningQuests.Select(qst => qst.Quest.Id).ToList();
                QuestController.Instance.ExecuteInRunningQuests<ListenCardsQuest>((quest) => quest.Complete(factListenData));
                bool cardIsForgotten = cardsList[cardIndex].state == CardsState.Forgotten;
                if (cardIsForgotten) {
                    factEventDetails.ListenedForgottenFact();
                } else {
                    factEventDetails.FullListenFact();
                }
                FactsController.Instance.ChangeStateCard(Fact, CardsState.Listened);
                ThemeViewController.Instance.ReloadCard(FactsController.Instance.GetFactCard(Fact));
                bool questsCompleted = !questIdsBefore.SequenceEqual(QuestController.Instance.RunningQuests.Select(qst => qst.Quest.Id));
                
                if (questsCompleted || cardIsForgotten) {
                    sayCallback?.Invoke(true);
                    ClearAndCloseGUI();
                    if (cardIsForgotten) {
                        Rewards.Instance.EnergyRewardForForgottenCard(cardsList[cardIndex].GetId());
                    }
                } else {
                    // Wraps around. With 3 cards and cardIndex 2, the next index is 3, which is
                    // greater than 2, so it becomes 0.
                    cardIndex++;
                    if (cardIndex > cardsList.Count - 1) {
                        cardIndex = 0;
                    }
                    // The recursive call subscribes the next handler before this one unsubscribes
                    // below. The delegate invocation in progress already holds its list, so the
                    // new handler does not run in the same call.
                    ShowFactInSlideShow(cardsList, cardIndex, sayCallback);
                }
            }
            callBackAfterFact -= onFactListened;
        };
        callBackAfterFact += onFactListened;
        // A slideshow hider is used so that finishing a card does not close the window; the
        // handler above decides that.
        currentHidder = new HidderFactSlideShow(this);
        ChooseFactPleer();
        currentPleer.PlayFact(Fact);
    }

    /// <summary>
    /// Does nothing when no cards match the current tag, so no In event is logged and the window
    /// stays closed. The first card is chosen at random.
    /// </summary>
    public void StartSlideShow() {
        var availableCards = FactsController.Instance.AvailableCardsByCurrentTag();
        if (availableCards.Count < 1) {
            return;
        }
        EventProcessor.Instance.AddEvent(UserEventType.EventType.In, SLIDESHOW_LOCATION_EVENT);
        svgImage.enabled = false;
        AudioManager.instance.MuteAllSoundsWithExcepted(true, new[] { CLICK_SOUND_NAME });
        SetActiveFactWindow(true);
        QuestController.Instance.SkipCurrentSayWithCallback(out var sayCallback, true);
        int cardIndex = UnityEngine.Random.Range(0, availableCards.Count);
        ShowFactInSlideShow(availableCards, cardIndex, sayCallback);
    }

    /// <summary>
    /// If Fact.type does not parse or matches none of the four cases, currentPleer keeps its
    /// previous value.
    /// </summary>
    protected void ChooseFactPleer() {
        if (Enum.TryParse(Fact.type, out Fact.FactType factType)) {
            switch (factType) {
                case Fact.FactType.IMAGE:
                    currentPleer = new ImageFactPleer(this);
                    break;
                case Fact.FactType.EXERCISE:
                    currentPleer = new ExerciseFactPleer(this);
                    break;
                case Fact.FactType.SLIDES:
                    currentPleer = new SlidesFactPleer(this);
                    break;
                case Fact.FactType.AUDIO:
                    currentPleer = new AudioFactPleer(this);
                    break;
            }
        }
    }

    public virtual void Hide(bool fullListen) {
        currentHidder.Hide(fullListen);
    }

    /// <summary>
    /// Order matters here: playback stops and the window closes before the callback, so handlers
    /// see the GUI already closed.
    /// </summary>
    protected virtual void SimpleModeHide(bool fullListen) {
        currentPleer.StopFact();
        ClearAndCloseGUI();
        AudioManager.ClickSound();
        ExecuteCallbackAfterFact(fullListen);
    }

    /// <summary>
    /// Leaves the window open; closing is left to the handler ShowFactInSlideShow registered.
    /// </summary>
    protected void SlideShowHide(bool fullListen) {
        currentPleer.StopFact();
        ExecuteCallbackAfterFact(fullListen);
    }

    /// <summary>
    /// Unmutes all sounds, undoing the mute from Show or StartSlideShow.
    /// </summary>
    protected virtual void ClearAndCloseGUI() {
        SetActiveFactWindow(false);
        SetFactImage(null);
        AudioManager.instance.MuteAllSounds(false);
    }

    public void SetActiveFactWindow(bool show) {
        window.SetActive(show);
    }

    public void ExecuteCallbackAfterFact(bool fullListen) {
        callBackAfterFact?.Invoke(new FactListenData(fullListen, Fact));
    }

    //clicks
    public void OnClickHide() {
        // Ignored during the cooldown. The NPC and speech cache are stopped first, then the hide
        // counts as a partial listen.
        if (coolDownClick) return;
        StopSayingNPC();
        SpeechCashe.speechCashe.Stop();
        Hide(false);
    }

    public void Replay() {
        if (coolDownClick) return;
        // Stops every coroutine on this component, including running exercise slides and
        // PlaySlides, before restarting the fact from the beginning.
        StopAllCoroutines();
        CoolDownClick();
        AudioManager.ClickSound();
        StopSayingNPC();
        SpeechCashe.speechCashe.Stop();
        currentPleer.StopFact();
        currentPleer.PlayFact(Fact);
    }

    protected async void CoolDownClick() // 600ms
    {
        SetCooldownClick(true);
        // The second argument makes the delay ignore time scale, so the cooldown still runs while
        // the game is paused.
        await UniTask.Delay(COOLDOWN, true);
        SetCooldownClick(false);
    }

    protected void SetCooldownClick(bool coolDown) {
        coolDownClick = coolDown;
    }

    public void ResetColor() {
        // Restores full alpha and keeps the RGB values, after the picture animations have faded
        // it.
        IconColor = new Color(IconColor.r, IconColor.g, IconColor.b, 1f);
    }

    public virtual void TryGetAndPutImage(string image) {
        PictureRepository.Instance.TryGetAndPut(image, PictureRepository.GetFactPicturePath(image),
            async (PictureRepository.PictureCacheObject cachedPicture) => {
                // If the cache has no sprite, it loads the PNG version of the same name as a
                // lesson picture. The image is enabled only after a sprite is set.
                Sprite sprite = (cachedPicture.sprite != null) ? cachedPicture.sprite :
                    (await PictureRepository.Instance.GetLessonPicture(PictureRepository.ChangeExtensionToPNG(image), svgImage)).sprite;
                SetFactImage(sprite);
                svgImage.enabled = true;
            }, svgImage);
    }

    public virtual void SetFactText(string label) {
        text.text = label;
    }

    public virtual void SetFactImage(Sprite sprite) {
        svgImage.sprite = sprite;
    }

    //sound
    public virtual void PlaySpeech(string speech, Action<bool> afterPlay) {
        talkingNPC = NPC.GetNPCNameBySpeechCharacter(speech);
        QuestController.GetNPC(talkingNPC).Say(speech, afterPlay);
    }

    public virtual void PlaySpeech(string speech, Action<bool> afterPlay, Action<SpeechCashe.SpeechCacheObject> beforePlay)
    {
        talkingNPC = NPC.GetNPCNameBySpeechCharacter(speech);
        QuestController.GetNPC(talkingNPC).Say(speech, afterPlay, beforePlay);
    }

    /// <summary>
    /// Waits until the speech has started and reported its length, then waits the longer of
    /// slideTime and that length. For example, a 3 s slide with a 4.2 s speech waits 4.2 s. The
    /// progress bar is reset to that length only when attempt is not -1.
    /// </summary>
    IEnumerator PlayExerciseSpeech(string speech, float slideTime, int attempt = -1)
    {
        float delay = -1f;
        PlaySpeech(speech, null, (speechCache) =>
        {
            delay = slideTime > speechCache.Length ? slideTime : speechCache.Length;
            if (attempt > -1) ShowExerciseFactProgressBar(delay, attempt);
        });

        // delay starts at -1 and becomes non-negative only inside the beforePlay callback, so this
        // condition holds until the speech has begun.
        yield return new CustomWaitForBoolean(() => delay < 0);
        yield return new CustomWaitForSecondsRealtime(delay);
    }

    public void StopSayingNPC() {
        SubtitlesBox.ChangeStateSubs(false);
        // If the name is not a registered NPC, the speech cache is stopped directly.
        if (QuestController.ContainsNPC(talkingNPC)) {
            QuestController.GetNPC(talkingNPC).ShutUp();
        } else {
            SpeechCashe.speechCashe.Stop();
        }
    }

    public void ChooseNPC() {
        // Shows the test speaker for speeches by IRA_TEST_SPEAKER; any other speaker shows
        // norlalin and hides the test speaker.
        if (talkingNPC == "IRA_TEST_SPEAKER") {
            ShowTestIRA();
        } else {
            ShowThemeNPC();
        }
    }

    public virtual void ShowThemeNPC() {
        QuestController.GetNPC("norlalin").Show(true);
        QuestController.GetNPC("IRA_TEST_SPEAKER").Hide();
    }

    protected virtual void ShowTestIRA() {
        QuestController.GetNPC("IRA_TEST_SPEAKER").Appear();
        QuestController.GetNPC("norlalin").Show(false);
    }

    /// <summary>
    /// Both are false when Fact.require is null.
    /// </summary>
    protected bool HasRandomOptions => Fact.require?.Contains(EXERCISE_SLIDES_RANDOM) ?? false;
    protected bool HasIgnoreRepetitionOptions => Fact.require?.Contains(EXERCISE_SLIDES_IGNORE_REPETITIONS) ?? false;

    /// <summary>
    /// Exercise slides start only after a full listen of the intro.
    /// </summary>
    public void StartExerciseSlides(bool fullListening)
    {
        if (fullListening == false) {
            return;
        }

        StartCoroutine(ShowExerciseSlides());
    }

    protected IEnumerator WaitPlayExerciseSlides()
    {
        // The random option takes priority when both options are present.
        if (HasRandomOptions) {
            yield return StartCoroutine(PlayExerciseSlidesRandom());
        }
        // Ignore type of playing exercise mode
        else if (HasIgnoreRepetitionOptions) {
            yield return StartCoroutine(PlayExerciseIgnoredRepetitions());
        }
        else {
            yield return StartCoroutine(PlayExerciseSlidesSequentially());
        }
    }

    /// <summary>
    /// Restores the fact's own label and image. The closing speech is the first resource if it is
    /// non-empty; otherwise it is a random speech from the exerciseDone tag. The hideAction runs
    /// after that speech.
    /// </summary>
    protected void FinishExerciseFact(Action<bool> hideAction) {
        SetFactText(Fact.LabelAfterFilter());
        TryGetAndPutImage(Fact.image);
        if (Fact.resources.Count > 0 && !string.IsNullOrEmpty(Fact.resources[0])) {
            PlaySpeech(Fact.resources[0], hideAction);
        } else {
            string speech = TagRepository.Instance.TagById(FINISH_EXERCISE_FACT_SPEECHES).tags.GetRandomElement();
            PlaySpeech(speech, hideAction);
        }
    }

    protected virtual IEnumerator ShowExerciseSlides()
    {
        yield return StartCoroutine(WaitPlayExerciseSlides());
        FinishExerciseFact(Hide);
    }

    protected IEnumerator PlayExerciseSlidesRandom()
    {
        yield return StartCoroutine(PlayExerciseSlides(isRandomMode: true));
    }

    protected IEnumerator PlayExerciseSlidesSequentially()
    {
        yield return StartCoroutine(PlayExerciseSlides(isRandomMode: false));
    }

    protected IEnumerator PlayExerciseIgnoredRepetitions()
    {
        yield return StartCoroutine(PlayeExerciseIgnoreFieldRepetitions());
    }



    /// <summary>
    /// Plays each slide exactly once in order, with the counter going down. With 4 slides, indices
    /// 0 to 3 show counters 4, 3, 2, 1. Slides with empty text play silently.
    /// </summary>
    protected IEnumerator PlayeExerciseIgnoreFieldRepetitions()
    {
        ExersiseSlidesData data = GetExersiseSlidesData();

        int repetitions = Fact.slides.Count;
        for (int repetition = repetitions; repetition > 0; repetition--)
        {
            var index = repetitions - repetition;
            var slide = Fact.slides[index];
            var isSilentSlide = data.SilentSlides.Contains(slide);
            yield return StartCoroutine(PlaySlide(slide, data.CachedTexts, isSilentSlide, repetition));

            // Removes a cached text after each voiced slide. Once the list is empty,
            // SetUpFactFromExerciseSlide shows empty text for every later slide.
            if (!isSilentSlide && data.CachedTexts.Count > 0)
            {
                data.CachedTexts.RemoveAt(0);
            }

        }
        yield return StartCoroutine(EndPlayExerciseSlides());
    }

    /// <summary>
    /// Voiced slides play once each, in order. Then the picture hides, the SPEECH_ON_YOUR_OWN
    /// speech plays in full, and the silent slides play, repeated by MultiplySequence with
    /// Repetitions. Only silent slides are shuffled in random mode.
    /// </summary>
    protected IEnumerator PlayExerciseSlides(bool isRandomMode)
    {
        ExersiseSlidesData data = GetExersiseSlidesData();

        data.SilentSlides = data.SilentSlides.MultiplySequence(data.Repetitions);
        if (isRandomMode) {
            data.SilentSlides.Shuffle();
        }

        yield return StartCoroutine(PlayVoicedSlides(data.VoicedSlides, data.CachedTexts));
        yield return StartCoroutine(ShowOrHidePictureWithAnimation(false));
        yield return StartCoroutine(PlaySpeechWithWaiting(SPEECH_ON_YOUR_OWN));
        yield return StartCoroutine(PlaySilentSlides(data.SilentSlides, data.CachedTexts));
        yield return StartCoroutine(EndPlayExerciseSlides());
    }

    protected IEnumerator EndPlayExerciseSlides()
    {
        SetFactText(Fact.LabelAfterFilter());
        TryGetAndPutImage(Fact.image);
        yield return StartCoroutine(ShowOrHidePictureWithAnimation(true));
    }

    private ExersiseSlidesData GetExersiseSlidesData() 
    {
        // The repetition count comes from LessonCustomRepetitionsUtility for this Fact. Only the
        // silent slides in PlayExerciseSlides use it.
        int repetitions = new LessonCustomRepetitionsUtility(Fact).GetFactExerciseRepetitions();
        var (voicedSlides, silentSlides) = GetVoicedAndSilentExerciseSlides();

        List<(string picture, string text)> cachedTexts = GetCachedTexts(voicedSlides);

        return new ()
        {
            CachedTexts = cachedTexts,
            Repetitions = repetitions,
            VoicedSlides = voicedSlides,
            SilentSlides = silentSlides,
        };
    }

    /// <summary>
    /// Pairs each voiced slide's first picture with its hashtag-filtered text.
    /// SetUpFactFromExerciseSlide looks these up by picture.
    /// </summary>
    protected List<(string picture, string text)> GetCachedTexts(IEnumerable<Fact.FactSlide> voicedSlides)
    {
        List<(string picture, string text)> cachedTexts = new List<(string picture, string text)>();
        foreach (var slide in voicedSlides) {
            cachedTexts.Add((slide.pictures.First(), slide.text.FilterHashTagFromDictionary()));
        }
        return cachedTexts;
    }


    protected (List<Fact.FactSlide> voicedSlides, List<Fact.FactSlide>  silentSlides) GetVoicedAndSilentExerciseSlides()
    {
        List<Fact.FactSlide> voicedSlides = new List<Fact.FactSlide>();
        List<Fact.FactSlide> silentSlides = new List<Fact.FactSlide>();
        foreach (var slide in Fact.slides)
        {
            // A slide with null or empty text is silent; every other slide is voiced.
            if (string.IsNullOrEmpty(slide.text))
                silentSlides.Add(slide);
            else
                voicedSlides.Add(slide);
        }

        return (voicedSlides, silentSlides);
    }

    /// <summary>
    /// Same wait as PlayExerciseSpeech, but without a minimum slide time or a progress bar.
    /// </summary>
    protected IEnumerator PlaySpeechWithWaiting(string speech)
    {
        float delay = -1f;
        PlaySpeech(speech, null, (speechCache) => delay = speechCache.Length);

        yield return new CustomWaitForBoolean(() => delay < 0);
        yield return new CustomWaitForSecondsRealtime(delay);
    }

    protected IEnumerator PlayVoicedSlides(IEnumerable<Fact.FactSlide> slides, List<(string picture, string text)> cachedTexts)
    {
        // The counter goes from the slide count down to 1, and PlaySlide shows it on the counter
        // label.
        int repetitions = slides.Count();
        foreach (var slide in slides)
        {
            yield return StartCoroutine(PlaySlide(slide, cachedTexts, false, repetitions));
            repetitions--;
        }
    }

    protected IEnumerator PlaySilentSlides(IEnumerable<Fact.FactSlide> slides, List<(string picture, string text)> cachedTexts)
    {
        int repetitions = slides.Count();
        // The chance grows by 0.05 after each slide without an extra speech and resets to 0.05
        // after one plays. For example, after three misses in a row it is 0.2.
        float chance = START_EXTRA_SPEECH_CHANCE;
        foreach (var slide in slides)
        {
            yield return TryLaunchExtraSpeech(chance,
                onSuccess: () => { chance = START_EXTRA_SPEECH_CHANCE; }, 
                onFailed: () => { chance += START_EXTRA_SPEECH_CHANCE; });

            yield return StartCoroutine(PlaySlide(slide, cachedTexts, true, repetitions));
            repetitions--;
        }
    }

    /// <summary>
    /// Sets the picture and text, fades in, and shows the bar for slide.time. A silent slide then
    /// waits slide.time minus the fade-out time: with a 5 s slide and a 1 s hide it waits 4 s. A
    /// voiced slide waits for its speech, at least slide.time. Both fade out at the end.
    /// </summary>
    protected IEnumerator PlaySlide(Fact.FactSlide slide, List<(string picture, string text)> cachedTexts, bool isSilent, int repetitions) {
        SetUpFactFromExerciseSlide(slide, cachedTexts);
        yield return StartCoroutine(ShowOrHidePictureWithAnimation(true));
        ShowExerciseFactProgressBar(slide.time, repetitions);
        if (isSilent) {
            float duration = slide.time - svgHideTime;
            yield return new CustomWaitForSeconds(duration);
        } else {
            yield return StartCoroutine(PlayExerciseSpeech(slide.text, slide.time, repetitions));
        }
        yield return StartCoroutine(ShowOrHidePictureWithAnimation(false));
    }

    /// <summary>
    /// Succeeds when the chance is at least Random.value. The callbacks run before the speech, so
    /// the caller's chance is updated first. slideTime 0 makes the wait equal the speech length,
    /// and attempt -1 leaves the progress bar as it is.
    /// </summary>
    private IEnumerator TryLaunchExtraSpeech(float chance, Action onSuccess, Action onFailed) {
        float randomValue = UnityEngine.Random.value;
        if (chance >= randomValue) {
            onSuccess();

            List<string> repeaterSpeeches = TagRepository.Instance.TagById(EXERCISE_REPEAT_SPEECHES).tags;
            yield return StartCoroutine(PlayExerciseSpeech(repeaterSpeeches.GetRandomElement(), 0, attempt: -1));
        }
        else {
            onFailed();
        }
    }


    protected void SetUpFactFromExerciseSlide(Fact.FactSlide slide, List<(string picture, string text)> cachedTexts)
    {

        string picture = slide.pictures.First();
        TryGetAndPutImage(picture);

        // Looks up text by the slide's first picture. When no cached texts remain, the text is
        // empty.
        string slideText = cachedTexts.Count > 0 ? cachedTexts.Find(cache => cache.picture == picture).text : string.Empty;
        SetFactText(slideText);
    }

    /// <summary>
    /// Only the alpha changes; RGB stays as it is. The coroutine handle is kept so the next call
    /// can pass the previous animation to CoroutineExtension.Restart.
    /// </summary>
    protected IEnumerator ShowOrHidePictureWithAnimation(bool show) {
        
        Color target = svgImage.color;
        float timeAnimation;
        if (show) {
            target.a = 1;
            timeAnimation = svgShowTime;
        } else {
            target.a = 0;
            timeAnimation = svgHideTime;
        }

        playPictureAnimationCoroutine = CoroutineExtension.Restart(playPictureAnimationCoroutine, this, PlayPictureAnimation(timeAnimation, target));
        yield return playPictureAnimationCoroutine;
    }

    /// <summary>
    /// Returns at once if the color already equals the target, or jumps straight to the target when
    /// the time is zero or negative. Otherwise it lerps from the current color each frame with t
    /// equal to elapsed time divided by the duration, so each frame covers a growing fraction of
    /// the remaining gap.
    /// </summary>
    protected IEnumerator PlayPictureAnimation(float timeAnimation, Color target) {
        if (svgImage.color == target)
            yield break;

        if (timeAnimation <= 0) {
            svgImage.color = target;
            yield break;
        }

        float time = 0;
        yield return new CustomWaitForBoolean(() => time < timeAnimation, from: () => svgImage.color = target, 
            progress: () => {
                time += Time.deltaTime;
                svgImage.color = Color.Lerp(svgImage.color, target, time / timeAnimation);
            });
    }

    public void ShowExerciseFactProgressBar(float barLength, int currentCount)
    {
        // Invariant culture keeps the counter digits the same in every locale.
        exerciseFactCounter.text = currentCount.ToString(CultureInfo.InvariantCulture);
        exerciseProgressBar.SetMaxValueBar(barLength);
        exerciseProgressBar.EnableBar();
    }

    public void HideExerciseFactProgressBar()
    {
        exerciseProgressBar.DisableBar();
    }

    public void StartSlides() {
        // Started by method name, so StopCoroutine("PlaySlides") could stop it.
        StartCoroutine("PlaySlides");
    }

    /// <summary>
    /// Loads each slide's picture, then waits that slide's time. A time entry matching the current
    /// language replaces the default. The last slide's picture is shown with no wait after it.
    /// </summary>
    protected IEnumerator PlaySlides() {
        for (int i = 0; i < Fact.slides.Count; i++) {
            TryGetAndPutImage(Fact.slides[i].pictures.First());
            if (i == Fact.slides.Count - 1)
                yield break;

            float time = Fact.slides[i].time;
            int index = Fact.slides[i].times.FindIndex(time => time.language == LanguageControl.languagecontrol.Language);
            if (index > -1) {
                time = Fact.slides[i].times[index].time;
            }
            yield return new WaitForSecondsRealtime(time);
        }
    }

    /// <summary>
    /// Empty hooks for derived classes; PlaySound calls the float version with the sound's length.
    /// </summary>
    public virtual void ShowProgressBar(float factLength) {

    }

    public virtual void ShowProgressBar() {

    }

    /// <summary>
    /// After a fully heard speech, the fact either hides at once or plays its extra sound first.
    /// </summary>
    public virtual void AfterPlayFactSpeech(bool fullListening) {
        if (fullListening) {
            HideOrPlaySound();
        }
    }

    protected void HideOrPlaySound() {
        if (string.IsNullOrEmpty(Fact.sound)) {
            Hide(true);
            return;
        }

        PlayOrDownloadSound();
    }

    /// <summary>
    /// If the clip is not available locally, PlaySound throws AudioClipMissedException. The sound
    /// is then fetched and PlaySound is passed as the callback to retry.
    /// </summary>
    protected void PlayOrDownloadSound() {
        try {
            PlaySound();
        } catch (AudioClipMissedException) {
            Debug.Log("Try download fact sound");
            FactsController.GetSoundResource(Fact.sound, PlaySound);
        }
    }

    /// <summary>
    /// The file extension is stripped before playing. The progress bar gets the clip length before
    /// playback starts.
    /// </summary>
    protected void PlaySound() {
        SpeechCashe.speechCashe.Play(
            PictureRepository.RemoveExtension(Fact.sound),
            (SpeechCashe.SpeechCacheObject obj) => ShowProgressBar(obj.Length),
            AfterPlaySound);
    }

    /// <summary>
    /// The fact hides as fully heard only if the sound was fully played.
    /// </summary>
    protected virtual void AfterPlaySound(bool fullListening) {
        if (fullListening) {
            Hide(true);
        }
    }

    /// <summary>
    /// Hider for single facts: Hide stops playback, closes the window and fires the callback.
    /// </summary>
    protected class HidderFactSimpleMode : HidderFact {
        public HidderFactSimpleMode(FactGUI factGUI) : base(factGUI) {
        }

        public override void Hide(bool fullListen) {
            factGUI.SimpleModeHide(fullListen);
        }
    }

    /// <summary>
    /// Hider for the slideshow: the Out event is logged on every Hide, after the callback,
    /// including ones that lead on to the next card.
    /// </summary>
    protected class HidderFactSlideShow : HidderFact {
        public HidderFactSlideShow(FactGUI factGUI) : base(factGUI) {
        }

        public override void Hide(bool fullListen) {
            factGUI.SlideShowHide(fullListen);
            EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, SLIDESHOW_LOCATION_EVENT);
        }
    }

    /// <summary>
    /// Bundle of slide lists, cached texts and repetition count built by GetExersiseSlidesData for
    /// one exercise run.
    /// </summary>
    public class ExersiseSlidesData 
    { 
        public List<(string picture, string text)> CachedTexts;
        public int Repetitions;
        public List<Fact.FactSlide> VoicedSlides;
        public List<Fact.FactSlide> SilentSlides;
    }

}
