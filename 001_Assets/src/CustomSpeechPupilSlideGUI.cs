/*
 * Library entry for a custom speech on pupil slides; actions pass speechId to PupilSlideManager.
 * Unlike the fact and test entries, choosing a speech doesn't enable a lesson button.
 */
using UnityEngine;

public class CustomSpeechPupilSlideGUI : CustomSpeechRequestGUI
{
    public override void SetTag()
    {
        AudioManager.ClickSound();
        PupilSlideManager.Instance.ShowCreateTagWindow(speechId, FillHashTagField);
    }
    
    public override void DeleteSpeech()
    {
        AudioManager.ClickSound();
        PupilSlideManager.Instance.ShowWarningSpeechDeleteMessage(speechId);
    }

    public override void OnClick()
    {
        AudioManager.ClickSound();
        // Passes whether the microphone marker is shown along with the id.
        PupilSlideManager.Instance.SetCustomSpeechFromLibrary(speechId, microMarker.activeSelf);
        PupilSlideManager.Instance.HideCustomSpeechesView();
    }
}
