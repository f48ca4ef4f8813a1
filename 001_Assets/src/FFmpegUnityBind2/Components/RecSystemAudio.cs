// Stand-in for FFmpeg Unity Bind 2's RecSystemAudio (missing from the vendored copy; it implements the internal
// IRecAudio, so it lives here): keeps what the engine's audio output hands to OnAudioFilterRead while recording and
// writes it as a 16-bit PCM WAV.
using System.Collections.Generic;
using UnityEngine;

namespace FFmpegUnityBind2.Components
{
    internal class RecSystemAudio : MonoBehaviour, IRecAudio
    {
        private const int OUTPUT_FREQUENCY = 48000;

        private readonly List<float> samples = new List<float>();
        private readonly object samplesLock = new object();
        private int outputChannels = 2;
        private bool recording;

        public void StartRecording()
        {
            lock (samplesLock)
            {
                samples.Clear();
                recording = true;
            }
        }

        public void StopRecording(string savePath)
        {
            float[] recorded;
            lock (samplesLock)
            {
                recording = false;
                recorded = samples.ToArray();
                samples.Clear();
            }
            RecMicAudio.WriteWav(savePath, recorded, outputChannels, OUTPUT_FREQUENCY);
        }

        // The engine calls this on its audio thread with each block it outputs.
        private void OnAudioFilterRead(float[] data, int channels)
        {
            lock (samplesLock)
            {
                if (!recording) return;
                outputChannels = channels;
                samples.AddRange(data);
            }
        }
    }
}
