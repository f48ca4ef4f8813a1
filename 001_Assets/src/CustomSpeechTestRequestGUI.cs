/*
 * Library entry for a custom speech in test requests. Each action plays the click sound and passes
 * speechId to TestRequestManager.
 */
using UnityEngine;

public class CustomSpeechTestRequestGUI : CustomSpeechRequestGUI
{
    public override void SetTag()
    {
        AudioManager.ClickSound();
        // FillHashTagField is passed as the callback so the field can be refilled from the new
        // tag.
        TestRequestManager.Instance.ShowCreateTagWindow(speechId, FillHashTagField);
    }
    
    public override void DeleteSpeech()
    {
        AudioManager.ClickSound();
        TestRequestManager.Instance.ShowWarningSpeechDeleteMessage(speechId);
    }

    public override void OnClick()
    {
        AudioManager.ClickSound();
        // Passes whether the microphone marker is shown, then enables the lesson button and hides
        // the library.
        TestRequestManager.Instance.SetCustomSpeechFromLibrary(speechId, microMarker.activeSelf);
        TestRequestManager.Instance.SetInteractableLessonBut();
        TestRequestManager.Instance.HideCustomSpeechesView();
    }
}
