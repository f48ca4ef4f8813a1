// Stand-in for FFmpeg Unity Bind 2's RecMicAudio (missing from the vendored copy; it implements the internal IRecAudio,
// so it lives here): records the default microphone through the engine's Microphone and writes a 16-bit PCM WAV.
using System;
using System.IO;
using UnityEngine;

namespace FFmpegUnityBind2.Components
{
    internal class RecMicAudio : MonoBehaviour, IRecAudio
    {
        private const int MAX_LENGTH_SEC = 3600;
        private const int FREQUENCY = 44100;

        private AudioClip clip;

        public void StartRecording()
        {
            clip = Microphone.Start(null, false, MAX_LENGTH_SEC, FREQUENCY);
        }

        /// <summary>Without a microphone clip nothing is written, and the video command that reads the file fails.</summary>
        public void StopRecording(string savePath)
        {
            int recorded = Microphone.GetPosition(null);
            Microphone.End(null);
            if (clip == null)
            {
                Debug.LogError("RecMicAudio: no microphone recording to save.");
                return;
            }
            var samples = new float[Math.Max(0, recorded) * clip.channels];
            clip.GetData(samples, 0);
            WriteWav(savePath, samples, clip.channels, clip.frequency);
            clip = null;
        }

        internal static void WriteWav(string path, float[] samples, int channels, int frequency)
        {
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                int dataBytes = samples.Length * 2;
                writer.Write(new[] { (byte)'R', (byte)'I', (byte)'F', (byte)'F' });
                writer.Write(36 + dataBytes);
                writer.Write(new[] { (byte)'W', (byte)'A', (byte)'V', (byte)'E', (byte)'f', (byte)'m', (byte)'t', (byte)' ' });
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)channels);
                writer.Write(frequency);
                writer.Write(frequency * channels * 2);
                writer.Write((short)(channels * 2));
                writer.Write((short)16);
                writer.Write(new[] { (byte)'d', (byte)'a', (byte)'t', (byte)'a' });
                writer.Write(dataBytes);
                foreach (var s in samples)
                {
                    writer.Write((short)Mathf.RoundToInt(Mathf.Clamp(s, -1f, 1f) * 32767f));
                }
            }
        }
    }
}
