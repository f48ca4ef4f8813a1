/*
 * Starts and stops speech recognition; each call takes a callback for recognized text and one for
 * errors.
 */
using System;
using UnityEngine;

public interface ISpeechListener
{
    void StartRecognizeSpeech(Action<string> voiceRecognized, Action<string> onError);
    void StopRecognizeSpeech(Action<string> voiceRecognized, Action<string> onError);
}
