/*
 * iOS version of the speech service. It has the same pending-result chain as the Android version,
 * but each start creates a recognizer with no success check and starts it at once.
 */
using System;
using UnityEngine;

namespace Recognation
{
    /// <summary>
    /// Класс для распознования речи на IOS
    /// </summary>
    //Навык 2 уровня
    public class IOSRecognation : RecognationService
    {
        //распознователь для ОС IOS - необходим для распознования речи
        private NativeSpeechRecognition.IOSSpeechRecognizer iosRecognizer;

        public override void StartRecognizeSpeech(Action<string> voiceRecognized, Action<string> onError)
        {
            base.StartRecognizeSpeech(voiceRecognized, onError);
            // Each call replaces the previous recognizer in the field.
            iosRecognizer = NativeSpeechRecognition.IOSSpeechRecognizer.Create(RECOGNITION_LANGUAGE,
                                                                      (string result) =>
                                                                      {
                                                                          // Null first so the handler can remove itself, which
                                                                          // delivers each result only once, on the next
                                                                          // ExtractWords call.
                                                                          Action onRecognized = null;
                                                                          onRecognized = () => { voiceRecognized(result); voiceRecognizedIOS -= onRecognized; };
                                                                          voiceRecognizedIOS += onRecognized;
                                                                      }, 
                                                                      voiceRecognizedError);
            iosRecognizer.Start();
        }

        public override void StopRecognizeSpeech(Action<string> voiceRecognized, Action<string> onError)
        {
            base.StopRecognizeSpeech(voiceRecognized, onError);
            // The null check makes Stop a no-op before any start.
            iosRecognizer?.Stop();
        }

        public override void ExtractWords()
        {
            voiceRecognizedIOS();
        }
        protected override void PauseRecognizer()
        {
            // Pause and Resume need StartRecognizeSpeech to have run first, because iosRecognizer
            // is only assigned there.
            iosRecognizer.Pause();
        }

        protected override void ResumeRecognizer()
        {
            iosRecognizer.Resume();
        }

        //действие, вызываемое при распознавании речи на IOS
        private Action voiceRecognizedIOS = () => { };
    }
}
