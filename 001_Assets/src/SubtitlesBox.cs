/*
 * Shows subtitle text for voice clips in an upper or lower panel and hides it half a second after
 * the clip ends. A static subtitlesBox points to the most recently awakened box, and each box
 * remembers the one it replaced so it can restore it on destroy. A main line can be set aside
 * while an alternative line shows, then restored. StashSubs records the main text and the clip's
 * remaining time, RestoreSubs puts the text back, and HideSubsAfterRestoration hides the panel
 * after the recorded time plus the margin. Static helpers toggle the panel, the skip button and
 * the canvas sorting order.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SubtitlesBox : MonoBehaviour
{
    public static SubtitlesBox subtitlesBox;

    /// <summary>
    /// Negative, so subtracting it lengthens the delay: a 3-second clip keeps subtitles up for 3.5
    /// seconds.
    /// </summary>
    const float ExtraTimeAfterStop = -0.5f;

    [SerializeField] private GameObject subsDown;
    [SerializeField] private GameObject subsUp;
    /// <summary>
    /// Main text set aside by StashSubs or by an alternative line. Empty means nothing is stashed.
    /// </summary>
    private string mainSubText = "";
    public PositionSubtitles position;

    private GameObject subs;
    private Text subText;

    /// <summary>
    /// The box that was current before this one; it goes back into subtitlesBox when this one is
    /// destroyed.
    /// </summary>
    private SubtitlesBox oldsubs;

    float showTimeRemaining;

    /// <summary>
    /// Sorting order saved by HideBySortingOrder for ShowBySortingOrder to restore.
    /// </summary>
    int previousSortingOrder;

    public void ShowSubs(string text, AudioClip voice)
    {
        StopSubtitleCoroutines();
        // When Hong Kong is an available language, a space is added after each ideographic full
        // stop in the text.
        if (VersionController.Instance.availableLanguages.Contains(Language.HongKong))
            text = text.Replace("。", "。 ");
        // Earlier hide timers were stopped above, so only this clip's timer hides the panel.
        StartCoroutine(ShowSubtitles(text, voice));
    }

    public void ShowAlternativeSubs(string text, AudioClip voice)
    {
        // Unlike ShowSubs, this leaves running coroutines going, so a pending main hide may still
        // fire.
        StartCoroutine(ShowAlternativeSubtitles(text, voice));
    }

    IEnumerator ShowAlternativeSubtitles(string text, AudioClip voice)
    {
        if (subText != null)
        {
            // Only the first alternative line saves the main text; later ones keep the original
            // while it is stashed.
            if (string.IsNullOrEmpty(mainSubText))
                mainSubText = subText.text;
            subs.SetActive(LevelDesignMap.IsLevels || PlayerSettings.GetSubtitlesState());
            subText.text = text;
        }
        yield return new CustomWaitForSecondsRealtime(voice.length - ExtraTimeAfterStop, () =>
           {
               // Skipped if another line has replaced this one meanwhile, so a stale timer doesn't
               // restore over it.
               if (subText.text != text)
                   return;
               subs.SetActive(PlayerSettings.GetSubtitlesState());
               RestoreSubs();
           });
    }

    public void StashSubs(AudioSource source)
    {
        // Time left in the clip: a 10-second clip at 4 seconds gives 6, so
        // HideSubsAfterRestoration hides after 6.5 seconds.
        showTimeRemaining = source.clip.length - source.time;
        mainSubText = subText.text;
    }

    public void HideSubsAfterRestoration()
    {
        StartCoroutine(HidingSubsDelayed(showTimeRemaining - ExtraTimeAfterStop));
    }

    IEnumerator HidingSubsDelayed(float delay)
    {
        yield return new CustomWaitForSecondsRealtime(delay, () =>
        {
            subs.SetActive(false);
        });
    }

    public void RestoreSubs()
    {
        subText.text = mainSubText;
        // Cleared so the next alternative line stashes fresh text.
        mainSubText = "";
    }

    IEnumerator ShowSubtitles(string text, AudioClip voice)
    {
        if (LevelDesignMap.IsLevels || PlayerSettings.GetSubtitlesState() && subText != null)
        {
            subs.SetActive(LevelDesignMap.IsLevels || PlayerSettings.GetSubtitlesState());
            subText.text = text;
        }
        yield return new CustomWaitForSecondsRealtime(voice.length - ExtraTimeAfterStop, () =>
        {
            subs.SetActive(false);
        });
    }


    public void InterruptAndHideSubs()
    {
        StopSubtitleCoroutines();
        subs.SetActive(false);
    }

    public void InterruptAndRestoreSubs()
    {
        StopSubtitleCoroutines();
        RestoreSubs();
        // Uses the remaining time saved by the last StashSubs.
        HideSubsAfterRestoration();
    }

    private void StopSubtitleCoroutines()
    {
        StopAllCoroutines();
    }

    public static void StateSubs(bool state)
    {
        // Does nothing when the player has subtitles turned off.
        if (!PlayerSettings.GetSubtitlesState())
            return;
        ChangeStateSubs(state);
        if (subtitlesBox != null)
            SetShowSubs(state);
    }

    public static void ChangeStateSubs(bool state)
    {
        if (subtitlesBox == null)
            return;
        subtitlesBox.subs.SetActive(state);
        SetSkipButton(state);
    }

    public static void SetShowSubs(bool state)
    {
        if (state)
            subtitlesBox.ShowBySortingOrder();
        else
            subtitlesBox.HideBySortingOrder();
    }

    private static void SetSkipButton(bool state)
    {
        if (SkipButton.skipButton != null)
            SkipButton.skipButton.ActivateSkipButton(state);
    }


    public void ChangeOrderSubs(bool visible)
    {
        // 10 brings the canvas forward and -2 pushes it behind; previousSortingOrder is not
        // updated here.
        GetComponent<Canvas>().sortingOrder = visible ? 10 : -2;
    }
    public void HideBySortingOrder()
    {
        Canvas canvas = GetComponent<Canvas>();
        // Saved for ShowBySortingOrder. Calling this twice in a row saves -2 and loses the earlier
        // order.
        previousSortingOrder = canvas.sortingOrder;
        canvas.sortingOrder = -2;
    }
    public void ShowBySortingOrder()
    {
        GetComponent<Canvas>().sortingOrder = previousSortingOrder;
    }

    void Awake()
    {
        // A new box remembers the current one before taking its place.
        if (subtitlesBox != null & oldsubs == null)
            oldsubs = subtitlesBox;
        subtitlesBox = this;
        ChangePositionSubtitles(position);
    }

    void OnDestroy()
    {
        // Only a box that replaced another restores it; the first box leaves the static field
        // pointing at itself.
        if (oldsubs == null)
            return;
        subtitlesBox = oldsubs;
        oldsubs = null;
    }

    /// <summary>
    /// Picks the panel and its Text, searching inactive children too, so a hidden panel still
    /// resolves. Any other value keeps the previous choice.
    /// </summary>
    public void ChangePositionSubtitles(PositionSubtitles positionSubtitles)
    {
        switch (positionSubtitles)
        {
            case PositionSubtitles.UpPosition:
                subs = subsUp;
                subText = subsUp.GetComponentInChildren<Text>(true);
                break;
            case PositionSubtitles.DownPosition:
                subs = subsDown;
                subText = subsDown.GetComponentInChildren<Text>(true);
                break;
        }
    }
}
