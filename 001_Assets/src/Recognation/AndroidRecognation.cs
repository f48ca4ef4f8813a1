/*
 * Android version of the speech service. CheckSupported creates a recognizer only to report
 * whether recognition works. StartRecognizeSpeech creates a new recognizer each time, and each
 * recognized result is held as a pending action. Results reach the caller only when ExtractWords
 * runs those actions. Stop, Pause and Resume are forwarded to the recognizer most recently stored
 * in androidRecognizer.
 */
using System;
using UnityEngine;

namespace Recognation
{
    /// <summary>
    /// Класс для распознования речи на андроиде
    /// </summary>
    //Навык 2 уровня
    public class AndroidRecognation : RecognationService
    {
        //распознователь для ОС Android - необходим для распознования речи
        private NativeSpeechRecognition.AndroidSpeechRecognizer androidRecognizer;

        /// <summary>
        /// Проверяет поддерживается ли распознавание на устройстве клиента
        /// </summary>
        /// <param name="onGetSupportedResult">вызов функции с результатом результатом (true - поддерживается, false - нет)</param>
        public override void CheckSupported(Action<bool> onGetSupportedResult)
        {
            //распознователь речи 
            bool isSupported;
            (isSupported, androidRecognizer) 
                = NativeSpeechRecognition.AndroidSpeechRecognizer.TryCreate(RECOGNITION_LANGUAGE,
                                                                  (string msg) => { },
                                                                  (string error) => 
                                                                  {
                                                                      // Only errors classed as Unsupported are acted on
                                                                      // here; all other error types are ignored.
                                                                      var (errorType, errorMessage) = HandlerRecognizerErrors.DefineErrorRecognizer(error);
                                                                      switch (errorType)
                                                                      {
                                                                          case HandlerRecognizerErrors.ErrorTypes.Unsupported:
                                                                              Debug.LogError("Can't create Android Recognation because it's unsupported: " + errorMessage);
                                                                              // This false is in addition to the result that the
                                                                              // method passes at its end, so the callback can be
                                                                              // called more than once.
                                                                              onGetSupportedResult(false);
                                                                              androidRecognizer?.Dispose();
                                                                              break;
                                                                          default :
                                                                              break;
                                                                      }
                                                                  });
            // The recognizer from this check stays in androidRecognizer until StartRecognizeSpeech
            // replaces it.
            onGetSupportedResult(isSupported);
        }

        public override void StartRecognizeSpeech(Action<string> voiceRecognized, Action<string> onError)
        {
            base.StartRecognizeSpeech(voiceRecognized, onError);
            // Every call creates a new recognizer and overwrites the field.
            var (isSuccesssed, speechRecognizer) = NativeSpeechRecognition.AndroidSpeechRecognizer.TryCreate(RECOGNITION_LANGUAGE,
                                                                  (string result) =>
                                                                  {
                                                                      // Set to null first so the lambda can refer to
                                                                      // itself and remove itself from the chain after one
                                                                      // run. For example, if results "a" and "b" arrive,
                                                                      // one ExtractWords call passes "a" and then "b", and
                                                                      // a second call passes nothing.
                                                                      Action onRecognized = null;
                                                                      onRecognized = () => { voiceRecognized(result); voiceRecognizedAndroid -= onRecognized; };
                                                                      voiceRecognizedAndroid += onRecognized;
                                                                  },
                                                                  voiceRecognizedError);
            //проверка на поддежку создания распознавания
            androidRecognizer = speechRecognizer;
            // On failure, Start is skipped and the field still holds whatever TryCreate returned.
            if (isSuccesssed)
                androidRecognizer.Start();
        }

        public override void StopRecognizeSpeech(Action<string> voiceRecognized, Action<string> onError)
        {
            base.StopRecognizeSpeech(voiceRecognized, onError);
            // The null check makes Stop a no-op if no recognizer has been stored yet.
            androidRecognizer?.Stop();
        }

        public override void ExtractWords()
        {
            // Invocation works on a snapshot of the chain, so each pending handler runs even
            // though each one removes itself while running.
            voiceRecognizedAndroid();
        }
        protected override void PauseRecognizer()
        {
            // There is no null check here, so this needs a recognizer from CheckSupported or
            // StartRecognizeSpeech.
            androidRecognizer.Pause();
        }

        protected override void ResumeRecognizer()
        {
            androidRecognizer.Resume();
        }

        //действие, вызываемое при распознавании речи на андроиде
        private Action voiceRecognizedAndroid = () => { };
    }
}
