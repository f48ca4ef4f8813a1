// Stand-in for the Unity engine: AudioClip, a buffer of interleaved float samples with its format.
using System;

namespace UnityEngine
{
    /// <summary>
    /// AudioClip keeps all samples in memory as one interleaved float array. The WAV and MP3
    /// helpers build clips through Create and then SetData.
    /// </summary>
    public enum AudioType
    {
        UNKNOWN = 0,
        ACC = 1,
        AIFF = 2,
        IT = 10,
        MOD = 12,
        MPEG = 13,
        OGGVORBIS = 14,
        S3M = 17,
        WAV = 20,
        XM = 21,
        XMA = 22,
        VAG = 23,
        AUDIOQUEUE = 24
    }

    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3
    }

    public sealed class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);

        private float[] m_Data;
        private int m_Samples;
        private int m_Channels;
        private int m_Frequency;
        private AudioDataLoadState m_LoadState = AudioDataLoadState.Loaded;

        private AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            Create(name, lengthSamples, channels, frequency, stream, null, null);

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback) =>
            Create(name, lengthSamples, channels, frequency, stream, pcmreadercallback, null);

        // A reader callback fills the whole buffer at creation.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            if (channels <= 0) throw new ArgumentException("Number of channels must be greater than zero.");
            if (frequency <= 0) throw new ArgumentException("Frequency must be greater than zero.");
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0.");
            // The stream flag is neither stored nor used, so a streamed clip is filled once here.
            // Unity calls a streamed clip's reader repeatedly during playback.
            var clip = new AudioClip
            {
                name = name,
                m_Samples = lengthSamples,
                m_Channels = channels,
                m_Frequency = frequency,
                m_Data = new float[lengthSamples * channels]
            };
            if (pcmreadercallback != null)
            {
                pcmsetpositioncallback?.Invoke(0);
                pcmreadercallback(clip.m_Data);
            }
            return clip;
        }

        public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f;
        public int samples => m_Samples;
        public int channels => m_Channels;
        public int frequency => m_Frequency;
        public AudioDataLoadState loadState => m_LoadState;

        public bool LoadAudioData()
        {
            // Always returns true and only sets the state. Unity returns false when loading fails.
            m_LoadState = AudioDataLoadState.Loaded;
            return true;
        }

        public bool UnloadAudioData()
        {
            m_LoadState = AudioDataLoadState.Unloaded;
            return true;
        }

        // Reads data.Length interleaved values from the sample offset, wrapping round at the clip's end.
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || m_Data.Length == 0) return false;
            int start = ((offsetSamples * m_Channels) % m_Data.Length + m_Data.Length) % m_Data.Length;
            for (int i = 0; i < data.Length; i++) data[i] = m_Data[(start + i) % m_Data.Length];
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || m_Data.Length == 0) return false;
            if (offsetSamples < 0 || offsetSamples >= m_Samples) throw new ArgumentException("AudioClip.SetData failed; invalid offsetSamples.");
            int start = offsetSamples * m_Channels;
            for (int i = 0; i < data.Length; i++) m_Data[(start + i) % m_Data.Length] = data[i];
            return true;
        }

        // For the download stand-ins: a clip from a PCM WAV file (8, 16, 24 or 32-bit integer, or 32-bit float).
        internal static AudioClip FromWav(string name, byte[] wav)
        {
            if (wav == null || wav.Length < 44 || wav[0] != 'R' || wav[1] != 'I' || wav[2] != 'F' || wav[3] != 'F') return null;
            int channels = 0, rate = 0, bits = 0, format = 0;
            for (int p = 12; p + 8 <= wav.Length;)
            {
                string id = System.Text.Encoding.ASCII.GetString(wav, p, 4);
                int len = BitConverter.ToInt32(wav, p + 4);
                if (id == "fmt ")
                {
                    format = BitConverter.ToUInt16(wav, p + 8);
                    channels = BitConverter.ToUInt16(wav, p + 10);
                    rate = BitConverter.ToInt32(wav, p + 12);
                    bits = BitConverter.ToUInt16(wav, p + 22);
                }
                else if (id == "data" && channels > 0 && bits > 0)
                {
                    int bytes = bits / 8;
                    len = Math.Min(len, wav.Length - p - 8);
                    int count = len / bytes;
                    if (count < channels) return null;
                    var values = new float[count - count % channels];
                    for (int i = 0; i < values.Length; i++)
                    {
                        int o = p + 8 + i * bytes;
                        values[i] = bits switch
                        {
                            8 => (wav[o] - 128) / 128f,
                            16 => BitConverter.ToInt16(wav, o) / 32768f,
                            24 => ((wav[o] | (wav[o + 1] << 8) | (wav[o + 2] << 16)) << 8 >> 8) / 8388608f,
                            _ => format == 3 ? BitConverter.ToSingle(wav, o) : BitConverter.ToInt32(wav, o) / 2147483648f
                        };
                    }
                    AudioClip clip = Create(name, values.Length / channels, channels, rate, false);
                    clip.SetData(values, 0);
                    return clip;
                }
                p += 8 + len + (len & 1);
            }
            return null;
        }

        // For the download stand-ins: a clip from MPEG audio (MP3), decoded with NLayer.
        internal static AudioClip FromMp3(string name, byte[] mp3)
        {
            using var file = new NLayer.MpegFile(new System.IO.MemoryStream(mp3));
            var values = new System.Collections.Generic.List<float>();
            var buffer = new float[4608];
            for (int read; (read = file.ReadSamples(buffer, 0, buffer.Length)) > 0;) values.AddRange(new ArraySegment<float>(buffer, 0, read));
            if (values.Count == 0) return null;
            AudioClip clip = Create(name, values.Count / file.Channels, file.Channels, file.SampleRate, false);
            clip.SetData(values.ToArray(), 0);
            return clip;
        }
    }
}
