/*
 * Library entry for a custom speech in fact requests. Each action plays the click sound and passes
 * speechId to FactRequestManager.
 */
using UnityEngine;

public class CustomSpeechFactRequestGUI : CustomSpeechRequestGUI
{
    public override void SetTag()
    {
        AudioManager.ClickSound();
        // FillHashTagField is passed as the callback so the field can be refilled from the new
        // tag.
        FactRequestManager.Instance.ShowCreateTagWindow(speechId, FillHashTagField);
    }
    
    public override void DeleteSpeech()
    {
        AudioManager.ClickSound();
        FactRequestManager.Instance.ShowWarningSpeechDeleteMessage(speechId);
    }

    public override void OnClick()
    {
        AudioManager.ClickSound();
        // Passes whether the microphone marker is shown, then enables the lesson button and hides
        // the library.
        FactRequestManager.Instance.SetCustomSpeechFromLibrary(speechId, microMarker.activeSelf);
        FactRequestManager.Instance.SetInteractableLessonBut();
        FactRequestManager.Instance.HideCustomSpeechesView();
    }
}
