/*
 * Base for one entry in a custom-speech library. SetData takes a speech id string and fills the
 * markup GUI, tooltip, microphone marker, file name and hashtag field. Subclasses send the tag,
 * delete and select actions to their own screen's manager.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;
using static PictureRepository;

public abstract class CustomSpeechRequestGUI : DataBinded
{
    [SerializeField] protected CardToolTipHolder nameSpeech;
    [SerializeField] protected CustomMarkupGUI customMarkupGUI;
    [SerializeField] protected GameObject microMarker = null;
    [SerializeField] protected Text flleNameText = null;
    [SerializeField] protected InputField hashTagField = null;

    private const int MAX_SYMBOL_COUNT = 16;

    protected string speechId;
    protected string onlyNameLogoId;

    public override void SetData(object data)
    {
        // Non-string data gives null, and the slot stays empty after base.SetData.
        speechId = data as string;

        base.SetData(data);
        
        if (string.IsNullOrEmpty(speechId))
        {
            return;
        }

        customMarkupGUI.SetData(speechId);
        // OnlyNameLogoId caches onlyNameLogoId, which SetTexts reads, so it must run first.
        nameSpeech.SetCardNameToToolTip(OnlyNameLogoId());
        ShowMicrophoneMarker();
        SetTexts();
    }
    
    protected string OnlyNameLogoId()
    {
        var lastIndex = speechId.LastIndexOfAny(SLASHES);
        // When no separator is found, or the only one is at index 0, the whole id is kept. For
        // example, if '/' is in SLASHES, "sounds/hello.wav" has its last separator at 6 and gives
        // "hello.wav".
        return onlyNameLogoId = lastIndex <= 0 ? speechId : speechId.Substring(lastIndex + 1, speechId.Length - (lastIndex + 1));
    }
    
    protected void ShowMicrophoneMarker()
    {
        // The marker shows unless a user speech entry exists whose type is not Micro.
        var showMicro = !PlayerSettings.TryGetUserSpeech(speechId, out var pairSpeech)
                        || pairSpeech.Value == SoundType.Micro.ToString();
        microMarker.SetActive(showMicro);
    }

    protected void SetTexts()
    {
        flleNameText.text = onlyNameLogoId.CutOffFromEndAndReplaceEllipsis(MAX_SYMBOL_COUNT);
        FillHashTagField();
    }

    protected void FillHashTagField()
    {
        hashTagField.text = customMarkupGUI.GetHashTag().Item2;
    }

    public abstract void SetTag();
    public abstract void DeleteSpeech();
    
    /// <summary>
    /// The completion handler clears the click callback; the callback that stops playback is
    /// registered only after 300 ms.
    /// </summary>
    public async void PlaySpeech()
    {
        AudioManager.ClickSound();
        SpeechCashe.speechCashe.Play(speechId, null, fullListening => QuestSceneClickController.Instance.NullifyCallbackAfterClick());
        
        await UniTask.Delay(300);
        QuestSceneClickController.Instance.SetCallbackAfterClick(()=>{SpeechCashe.speechCashe.Stop();});
    }
}
