using System;

namespace Recognation
{
    /// <summary>
    /// Speech recognition of a platform: the subclass drives the platform recogniser, this base
    /// keeps the listener's callbacks and whether it is listening or paused. Recognition is in the
    /// interface language.
    /// </summary>
    public abstract class RecognationService : IRecognation
    {
        private Action<string> voiceRecognized;
        private bool recognizing;
        private bool paused;

        /// <summary>
        /// The culture name of the interface language ("ru-RU").
        /// </summary>
        protected string RECOGNITION_LANGUAGE => LanguageControl.languagecontrol.Culture;

        /// <summary>
        /// Hands a recogniser error to the listener that started the recognition.
        /// </summary>
        protected Action<string> voiceRecognizedError = _ => { };

        /// <summary>
        /// Platforms without a check of their own always support recognition.
        /// </summary>
        public virtual void CheckSupported(Action<bool> onGetSupportedResult)
        {
            onGetSupportedResult(true);
        }

        public virtual void StartRecognizeSpeech(Action<string> voiceRecognized, Action<string> onError)
        {
            this.voiceRecognized = voiceRecognized;
            voiceRecognizedError = onError ?? (_ => { });
            recognizing = true;
            paused = false;
        }

        public virtual void StopRecognizeSpeech(Action<string> voiceRecognized, Action<string> onError)
        {
            recognizing = false;
            paused = false;
        }

        /// <summary>
        /// Delivers the phrases recognised since the last call; called every frame.
        /// </summary>
        public abstract void ExtractWords();

        protected abstract void PauseRecognizer();

        protected abstract void ResumeRecognizer();

        public void Pause()
        {
            if (!recognizing || paused)
                return;
            paused = true;
            PauseRecognizer();
        }

        public void Resume()
        {
            if (!recognizing || !paused)
                return;
            paused = false;
            ResumeRecognizer();
        }

        /// <summary>
        /// Gives the listener a phrase as if it had been heard (the forced answer of a speech test).
        /// </summary>
        public void InsertForcedText(string text)
        {
            if (recognizing)
                voiceRecognized?.Invoke(text);
        }
    }
}
