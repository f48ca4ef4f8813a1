// Stand-in for the native speech recognition plugin (NativeSpeechRecognition): there is no microphone recogniser on
// this host; a recogniser that is listening (started, not paused or stopped) gets only the phrases a test hands to Hear.
using System;
using System.Collections.Generic;

namespace NativeSpeechRecognition
{
    public abstract class SpeechRecognizer : IDisposable
    {
        private static readonly List<SpeechRecognizer> listening = new List<SpeechRecognizer>();
        private readonly Action<string> onResult;
        private readonly Action<string> onError;
        private bool started, paused, disposed;

        public string Language { get; }

        protected SpeechRecognizer(string language, Action<string> onResult, Action<string> onError)
        {
            Language = language;
            this.onResult = onResult;
            this.onError = onError;
        }

        /// <summary>Delivers a recognised phrase to every recogniser that is listening.</summary>
        public static void Hear(string phrase)
        {
            SpeechRecognizer[] now;
            lock (listening) now = listening.ToArray();
            foreach (var r in now) r.onResult?.Invoke(phrase);
        }

        public void Start()
        {
            if (disposed) { onError?.Invoke("Recognizer is disposed"); return; }
            started = true;
            paused = false;
            Update();
        }

        public void Stop()
        {
            started = false;
            Update();
        }

        public void Pause()
        {
            paused = true;
            Update();
        }

        public void Resume()
        {
            paused = false;
            Update();
        }

        public void Dispose()
        {
            disposed = true;
            started = false;
            Update();
        }

        private void Update()
        {
            lock (listening)
            {
                listening.Remove(this);
                if (started && !paused && !disposed) listening.Add(this);
            }
        }
    }

    public sealed class AndroidSpeechRecognizer : SpeechRecognizer
    {
        private AndroidSpeechRecognizer(string language, Action<string> onResult, Action<string> onError) : base(language, onResult, onError) { }

        public static (bool, AndroidSpeechRecognizer) TryCreate(string language, Action<string> onResult, Action<string> onError)
            => (true, new AndroidSpeechRecognizer(language, onResult, onError));
    }

    public sealed class IOSSpeechRecognizer : SpeechRecognizer
    {
        private IOSSpeechRecognizer(string language, Action<string> onResult, Action<string> onError) : base(language, onResult, onError) { }

        public static IOSSpeechRecognizer Create(string language, Action<string> onResult, Action<string> onError)
            => new IOSSpeechRecognizer(language, onResult, onError);
    }
}
