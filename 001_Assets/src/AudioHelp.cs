/*
 * Queues and voices spoken help for places in a quest scene, using two saved flags that either
 * swap voiced help for a short text notification or turn help off. Start loads the speech entries
 * from a tag repository, sets four toggles from the flags and creates the cancellation source.
 * ShowAudioHelp either voices help directly or, when voiced help is hidden, shows the notification
 * and keeps the voicing in notificationAction until ExecuteNotificationAction runs it. Voicing
 * goes through BaseShowAudioHelp, which skips entries already heard and queues help while another
 * is playing. The NPC's finish callback calls EndAudioHelp, which starts the next queued entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;

public class AudioHelp: OnlyHddSavable
{
    /// <summary>
    /// Hashed "In" parameter that both notification animators use to slide in or out.
    /// </summary>
    private static readonly int In = Animator.StringToHash("In");

    [SerializeField] protected GameObject checkBoxWindow;
    [SerializeField] protected Toggle hideHelpCheckBox;
    [SerializeField] protected Toggle settingsCheckBox;
    [SerializeField] protected Toggle textHelpCheckBox;
    [Header("Notification audioHelp")]
    [SerializeField] protected Toggle notificationCheckBox;
    [SerializeField] protected Text notificationText;
    [SerializeField] protected Animator notificationAnim;
    [SerializeField] protected Animator notifCheckBoxAnim;
    
    protected const string HIDE_HELP_HASH_KEY = "HideAudioHelp";
    protected const string HIDE_TEXT_HELP_HASH_KEY = "HideTextHelp";
    protected const string TAG_AUDIO_HELP = "audioHelp";

    protected const int EXTRA_TIME_DELAY_HIDE = 1000;

    /// <summary>
    /// Keyed by the AudioHelpPlaces name as text and filled by GetNpcPhrase; every place passed to
    /// ShowAudioHelp needs an entry here, or the dictionary lookup throws.
    /// </summary>
    public readonly Dictionary<string, AudioHelpData> audioHelpSpeeches = new Dictionary<string, AudioHelpData>();
    /// <summary>
    /// Holds the two boolean flags; readers unbox them with a (bool) cast, so ParseSavableObject
    /// must set both keys before Start or ShowAudioHelp runs.
    /// </summary>
    private Hashtable HideHelp = new Hashtable();

    /// <summary>
    /// Help waiting while another is voiced; EndAudioHelp takes entries one at a time, and
    /// ChangeForcedActivation clears the queue when voiced help is turned off.
    /// </summary>
    private Queue<AudioHelpData> audioHelps = new Queue<AudioHelpData>();
    /// <summary>
    /// Voicing deferred by ShowAudioHelp while voiced help is hidden; a newer notification replaces
    /// it, and ExecuteNotificationAction runs it once.
    /// </summary>
    private Action notificationAction;

    /// <summary>
    /// A new source is created after each help ends; VoiceNextAudioHelp cancels it, so a pending
    /// delayed hide from the previous help does not close the window over the new one.
    /// </summary>
    private CancellationTokenSource cancellationTokenSource;
    /// <summary>
    /// Non-null while a help is being voiced; it serves as the busy flag and as the target of
    /// StopAudioHelp.
    /// </summary>
    private AudioHelpData currentAudioHelp;

    private bool IsGivingAudioHelpNow => currentAudioHelp != null;

    #region Savable

    /// <summary>
    /// Both flags are encoded with MiniJSON; ParseSavableObject later finds this entry by the
    /// HIDE_HELP_HASH_KEY text inside the stored string.
    /// </summary>
    public override string SavableObject => MiniJSON.JsonEncode(HideHelp);

    public override void ParseSavableObject()
    {
        try
        {
            // Takes the first stored string that contains the key text; if none matches, First
            // throws and the catch resets both flags to false.
            Hashtable settings = JsonConvert.DeserializeObject<Hashtable>(SettingsController.Instance.OnlyHddObjectsAfterParse.First(str => str.Contains(HIDE_HELP_HASH_KEY)));
            // A key missing from the stored JSON reads as null and becomes false through the
            // nullable cast.
            HideHelp[HIDE_HELP_HASH_KEY] = (bool?) settings[HIDE_HELP_HASH_KEY] ?? false;
            HideHelp[HIDE_TEXT_HELP_HASH_KEY] = (bool?) settings[HIDE_TEXT_HELP_HASH_KEY] ?? false;
        }
        catch (Exception)
        {
            // Any failure, such as no matching entry or bad JSON, leaves both flags off.
            HideHelp = new Hashtable() {{HIDE_HELP_HASH_KEY, false}, {HIDE_TEXT_HELP_HASH_KEY, false}};
        }
    }
    
    #endregion
    protected override void Start()
    {
        base.Start();
        // The speech table is loaded before any help can be requested; the toggle setters read
        // HideHelp, which must already be parsed.
        GetNpcPhrase();
        SetSettingsCheckBoxIsOn();
        SetSettingsTextHelpCheckBoxIsOn();
        SetNotifCheckBoxIsOn();
        SetMainCheckBoxIsOn();

        cancellationTokenSource = new CancellationTokenSource();
    }

    protected virtual void GetNpcPhrase()
    {
        // Each tag is read as "place, speechId[, hintName]"; for example "Intro, speech_1" gives
        // key "Intro" with an empty hint name. A tag with no comma throws on tags[1], and when a
        // place repeats, the last tag wins.
        TagRepository.Instance.TagById(TAG_AUDIO_HELP).tags.Select(tag => tag.Split(',')).ToList().ForEach(tags =>
        {
            audioHelpSpeeches[tags[0].Trim()] = new AudioHelpData(tags[1].Trim(), tags.Length > 2 ? tags[2].Trim() : "");
        });
    }

    public void ShowAudioHelp(AudioHelpPlaces place, string npcName)
    {
        // With voiced help hidden, the localized text is shown as a notification instead, unless
        // text help is hidden too, in which case nothing happens.
        if ((bool) HideHelp[HIDE_HELP_HASH_KEY])
        {
            if ((bool) HideHelp[HIDE_TEXT_HELP_HASH_KEY])
                return;
            notificationText.text = audioHelpSpeeches[place.ToString()].SpeechId.GetLocalization();
            // Both coroutines are stopped first, so a hide still running from an earlier
            // notification cannot close this one early.
            StopCoroutine(nameof(ShowNotificationHelp));
            StopCoroutine(nameof(HideNotificationHelp));
            StartCoroutine(nameof(ShowNotificationHelp));
            notificationAction = () => BaseShowAudioHelp(place, npcName);
        }
        else
            BaseShowAudioHelp(place, npcName);
    }

    private async void BaseShowAudioHelp(AudioHelpPlaces place, string npcName)
    {
        //когда происходит быстрый переход, то старый npc не успевает инициализироваться корректно и остается в берганде.
        //На него дается команда замолчать, но он не молчит. Чтобы этого избежать, проигрывание звука не сразу, а с небольшой задержкой   
        await UniTask.Delay(100, true);
        string placeNameKey = place.ToString();  
        // An entry heard before is not voiced again; ListenCurrentPlace sets the flag when voicing
        // starts, not when it ends.
        if (audioHelpSpeeches[placeNameKey].FullListened)
            return;

        AudioHelpData audioHelp = audioHelpSpeeches[placeNameKey];
        // The table and the queue share the same AudioHelpData instance, so a later request for
        // the same place overwrites the NPC of a queued entry.
        audioHelp.SetNpc(npcName);
        // For example, with two places requested back to back, the first is voiced and the second
        // waits in audioHelps until the first's Say callback runs EndAudioHelp.
        if (!IsGivingAudioHelpNow)
            VoiceNextAudioHelp(audioHelp);
        else
            audioHelps.Enqueue(audioHelp);
    }

    private void VoiceAudioHelp(AudioHelpData helpData)
    {
        NPC npc = QuestController.GetNPC(helpData.Npc);

        // When the entry names a hint, that hint is shown instead of arming the click-to-stop
        // callback.
        var hasHit = !string.IsNullOrEmpty(helpData.HintName);
        npc.Say(helpData.SpeechId, async fullListening =>
        {
            // If the speech was cut short while voiced help is on, the window and every hint close
            // at once. Otherwise the code waits up to EXTRA_TIME_DELAY_HIDE ms on a fresh token
            // before hiding, so the next help can cancel that wait.
            if (!fullListening && !(bool) HideHelp[HIDE_HELP_HASH_KEY])
            {
                HideAudioHelp();
                StopAllHints();
                cancellationTokenSource = new CancellationTokenSource();
            }
            else
            {
                cancellationTokenSource = new CancellationTokenSource();
                if (await UniTaskExtension.DelayOrCancelling(EXTRA_TIME_DELAY_HIDE, cancellationTokenSource))
                    HideAudioHelp();
            }

            // Runs after either branch; it clears currentAudioHelp and starts the next queued
            // help.
            EndAudioHelp();
        }, beforePlay =>
        {
            // Before playback, any earlier click callback is cleared and the check box window
            // opens.
            QuestSceneClickController.Instance.NullifyCallbackAfterClick();
            checkBoxWindow.SetActive(true);
            // Without a hint, the speech is stopped by a scene click, which is armed one second
            // later.
            if (!hasHit)
                StartCoroutine(SetOnClickCallback());
        }, null);
        
        if (hasHit)
            HintController.Instance.HintShow(helpData.HintName, true);
    }

    private void VoiceNextAudioHelp(AudioHelpData audioHelp)
    {
        currentAudioHelp = audioHelp;
        // Cancels the previous help's delayed hide, then marks this entry as heard and silences
        // every NPC before the new speech starts.
        cancellationTokenSource.Cancel();
        ListenCurrentPlace();
        QuestController.ShutUpEveryoneNPC();
        VoiceAudioHelp(currentAudioHelp);
    }

    //действия при появлении значка или при нажатии на значок
    public void ExecuteNotificationAction()
    {
        // Cleared after invoking, so a second tap does not voice the same help twice.
        notificationAction?.Invoke();
        notificationAction = null;
    }

    private void StopCurrentHint()
    {
        if (currentAudioHelp == null || string.IsNullOrEmpty(currentAudioHelp.HintName))
            return;

        HintController.Instance.HintShow(currentAudioHelp.HintName, false);
    }

    private void StopAllHints()
    {
        // Turns off every hint named in the table, including the empty names of entries that have
        // no hint.
        audioHelpSpeeches.Values.ToList().ForEach(help =>
        {
            HintController.Instance.HintShow(help.HintName, false);
        });
    }

    /// <summary>
    /// Метод для установки состояния чек бокса на основании состояния флага HideAudioHelp в настройках
    /// </summary>
    public void SetSettingsCheckBoxIsOn()
    {
        settingsCheckBox.isOn = (bool) HideHelp[HIDE_HELP_HASH_KEY];
    }
    /// <summary>
    /// Метод для установки состояния чек бокса на основании состояния флага HideTextHelp в настройках
    /// </summary>
    public void SetSettingsTextHelpCheckBoxIsOn()
    {
        textHelpCheckBox.isOn = (bool) HideHelp[HIDE_TEXT_HELP_HASH_KEY];
    }

    /// <summary>
    /// Метод для установки состояния чек бокса на основании состояния флага HideAudioHelp в настройках
    /// </summary>
    public void SetMainCheckBoxIsOn()
    {
        hideHelpCheckBox.isOn = (bool)HideHelp[HIDE_HELP_HASH_KEY];
    }
    /// <summary>
    /// Метод для установки состояния чек бокса на основании состояния флага HideAudioHelp в настройках
    /// </summary>
    public void SetNotifCheckBoxIsOn()
    {
        notificationCheckBox.isOn = (bool) HideHelp[HIDE_HELP_HASH_KEY];
    }

    public void HideAudioHelp()
    {
        checkBoxWindow.SetActive(false);
    }

    /// <summary>
    /// Stops the NPC speech of the current help, and does nothing when no help is playing.
    /// </summary>
    public void StopAudioHelp()
    {
        if (currentAudioHelp == null)
            return;
        
        NPC npc = QuestController.GetNPC(currentAudioHelp.Npc);           
        npc.StopTalkingSpeech(currentAudioHelp.SpeechId);
    }

    private void EndAudioHelp()
    {
        StopCurrentHint();

        currentAudioHelp = null;

        // The queue is left as it is when voiced help has been turned off in the meantime.
        if (audioHelps.Count == 0
            || (bool)HideHelp[HIDE_HELP_HASH_KEY])
            return;

        AudioHelpData helpData = audioHelps.Dequeue();
        VoiceNextAudioHelp(helpData);
    }

    private void ListenCurrentPlace()
    {
        if (currentAudioHelp == null)
            return;

        currentAudioHelp.FullListenedThisHelp();
    }

    /// <summary>
    /// Waits EXTRA_TIME_DELAY_HIDE ms (1000) before stopping.
    /// </summary>
    public async void StopAudioHelpWithDelay()
    {
        await UniTask.Delay(EXTRA_TIME_DELAY_HIDE);        
        StopAudioHelp();
    }

    private IEnumerator SetOnClickCallback()
    {
        // Arms the callback after one second of real time, which is not affected by the time
        // scale.
        yield return new WaitForSecondsRealtime(1f);
        QuestSceneClickController.Instance.SetCallbackAfterClick(async () =>
        {
            // If voiced help was turned off meanwhile, the stop comes one second after the click.
            if ((bool) HideHelp[HIDE_HELP_HASH_KEY])
                await UniTask.Delay(EXTRA_TIME_DELAY_HIDE);
            StopAudioHelp();
        });
    }

    #region Settings
    
    /// <summary>
    /// Метод для изменения состояния флага HideAudioHelp в настройках
    /// </summary>
    public void ChangeForcedActivation()
    {
        // A flag flipped to true means voiced help is now off, which is why that branch logs
        // AudioHelpOff and drops queued help.
        HideHelp[HIDE_HELP_HASH_KEY] = !(bool)HideHelp[HIDE_HELP_HASH_KEY];
        bool isEnabled = (bool)HideHelp[HIDE_HELP_HASH_KEY];
        var eventType = UserEventType.EventType.AudioHelpOn;
        if (isEnabled)
        {
            eventType = UserEventType.EventType.AudioHelpOff;
            //После отключения подсказок, убираем из очереди оставшиеся подсказки, чтобы не проигрывались после включения.
            audioHelps.Clear();
        }
        EventProcessor.Instance.AddEvent(eventType);
        SettingsController.Instance.Save();
    }

    /// <summary>
    /// Метод для изменения состояния флага HideTextHelp в настройках
    /// </summary>
    public void ChangeShowTextHelp()
    {
        // A true value hides the text notifications; the logged event matches the new state.
        HideHelp[HIDE_TEXT_HELP_HASH_KEY] = !(bool)HideHelp[HIDE_TEXT_HELP_HASH_KEY];
        EventProcessor.Instance.AddEvent((bool) HideHelp[HIDE_TEXT_HELP_HASH_KEY]
            ? UserEventType.EventType.TextHelpOff
            : UserEventType.EventType.TextHelpOn);
        SettingsController.Instance.Save();
    }

    #endregion
    /// <summary>
    /// Restarts the hide animation and cancels any show that is still counting down.
    /// </summary>
    public void ForceHideNotificationHelp()
    { 
        StopCoroutine(nameof(ShowNotificationHelp));
        StopCoroutine(nameof(HideNotificationHelp));
        StartCoroutine(nameof(HideNotificationHelp));
    }

    private void SetActiveNotificationAudioHelp(bool show)
    {
        notificationAnim.gameObject.SetActive(show);
    }

    private void SetActiveNotificationCheckBoxHelp(bool show)
    {
        notifCheckBoxAnim.gameObject.SetActive(show);
    }

    /// <summary>
    /// Plays the out animation, then deactivates the notification after one second.
    /// </summary>
    private IEnumerator HideNotificationHelp()
    {
        notificationAnim.SetBool(In,false);
        yield return new WaitForSecondsRealtime(1f);
        SetActiveNotificationAudioHelp(false);
    }
    /// <summary>
    /// Stays shown for three seconds, then starts the hide; the coroutines are started by name so
    /// StopCoroutine(nameof(...)) can stop them.
    /// </summary>
    private IEnumerator ShowNotificationHelp()
    {
        SetActiveNotificationAudioHelp(true);
        notificationAnim.SetBool(In,true);
        yield return new WaitForSecondsRealtime(3f);
        StartCoroutine(nameof(HideNotificationHelp));
    }

    public void ShowNotificationCheckBox()
    {
       SetActiveNotificationCheckBoxHelp(true);
       notifCheckBoxAnim.SetBool(In,true);
       StartCoroutine(nameof(HideNotificationCheckBox));
    }

    /// <summary>
    /// The out animation starts after two seconds, and both notification objects are deactivated
    /// half a second later.
    /// </summary>
    private IEnumerator HideNotificationCheckBox()
    {
        yield return new WaitForSecondsRealtime(2f);
        notifCheckBoxAnim.SetBool(In,false);
        yield return new WaitForSecondsRealtime(0.5f);
        SetActiveNotificationAudioHelp(false);
        SetActiveNotificationCheckBoxHelp(false);
    }

    /// <summary>
    /// Entry for one place: a speech id and an optional hint name from the tag, the NPC name set on
    /// each request, and a flag that stays true once voicing has started.
    /// </summary>
    public class AudioHelpData
    {
        private string speechId;
        private string hintName;
        private string npc;
        private bool fullListened;

        public string SpeechId => speechId;
        public string HintName => hintName;
        public string Npc => npc;
        public bool FullListened => fullListened;

        public AudioHelpData(string speechId, string hintName)
        {
            this.speechId = speechId;
            this.hintName = hintName;
            this.fullListened = false;
        }

        public void SetNpc(string npc)
        {
            this.npc = npc;
        }

        public void FullListenedThisHelp()
        {
            fullListened = true;
        }
    }
}
