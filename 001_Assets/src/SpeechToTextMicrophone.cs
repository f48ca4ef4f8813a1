/*
 * Wraps a platform speech recogniser behind the microphone interface. Start picks the iOS
 * implementation on iPhone and the Android one everywhere else, and every other method forwards to
 * it, so none of them may be called before Start has run. Update calls ExtractWords each frame.
 * StartRecordMicro and StopRecordMicro forward with callbacks that discard both results and
 * errors.
 */
using System;
using Recognation;
using SimpleFileBrowser;
using UnityEngine;

public class SpeechToTextMicrophone : BaseMicrophone, ISpeechListener
{
    private RecognationService recognation;

    private void Start()
    {
        CreateRecognation();
    }

    private void CreateRecognation()
    {
        recognation = Application.platform == RuntimePlatform.IPhonePlayer ? new IOSRecognation() : new AndroidRecognation();
        recognation.CheckSupported(HandleNotSupportedRecognizer);
    }

    private void HandleNotSupportedRecognizer(bool isSupported)
    {
    }

    public override void StartRecordMicro()
    {
        StartRecognizeSpeech((string _) => { }, _ => { });
    }

    public override void StopRecordMicro()
    {
        StopRecognizeSpeech(_ => { }, _ => { });
    }

    public void InsertForcedText(string text)
    {
        recognation.InsertForcedText(text);
    }

    public void StartRecognizeSpeech(Action<string> voiceRecognized, Action<string> onError)
    {
        recognation.StartRecognizeSpeech(voiceRecognized, onError);
    }

    public void Pause()
    {
        recognation.Pause();
    }

    public void Resume()
    {
        recognation.Resume();
    }

    public void StopRecognizeSpeech(Action<string> voiceRecognized, Action<string> onError)
    {
        recognation.StopRecognizeSpeech(voiceRecognized, onError);
    }

    private void Update()
    {
        recognation.ExtractWords();
    }
}
