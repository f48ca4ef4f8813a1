/*
 * Writes an AudioClip to disk as a 16-bit PCM WAV file. Save appends a .wav extension if it is
 * missing and reserves a zeroed 44-byte header. It writes the converted samples after that header,
 * then seeks back and fills the header in, because the RIFF size field needs the final stream
 * length.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

public class SaveWav : MonoBehaviour
{
    private const int HEADER_SIZE = 44;
    /// <summary>
    /// Float samples in -1..1 are multiplied by this, so after the truncating cast 0.5 becomes
    /// 16383 and -1.0 becomes -32767.
    /// </summary>
    private const int RESCALE_FACTOR = 32767;
    private const ushort ONE = 1;
    private const int BPS = 16;
    private const byte EMPTY_BYTE = 0;

    public static void Save(string filepath, AudioClip clip)
    {
        if (!filepath.ToLower().EndsWith(".wav"))
        {
            filepath += ".wav";
        }

        using (var fileStream = CreateEmpty(filepath))
        {
            // Samples must be written before the header, because WriteHeader reads
            // fileStream.Length to compute the RIFF chunk size.
            ConvertAndWrite(fileStream, clip);

            WriteHeader(fileStream, clip);
        }
    }

    private static FileStream CreateEmpty(string filepath)
    {
        var fileStream = new FileStream(filepath, FileMode.Create);
        for (var index = 0; index < HEADER_SIZE; ++index)
            fileStream.WriteByte(EMPTY_BYTE);

        return fileStream;
    }

    private static void ConvertAndWrite(Stream fileStream, AudioClip clip)
    {
        // GetData fills the whole buffer; it is sized samples * channels so all interleaved data
        // of a multi-channel clip is read.
        var samples = new float[clip.samples * clip.channels];
        clip.GetData(samples, 0);
        var intData = new short[samples.Length];
        // Each 16-bit sample takes two bytes, and BitConverter lays them out in the host byte
        // order.
        var bytesData = new byte[samples.Length * 2];
        for (var index = 0; index < samples.Length; ++index)
        {
            intData[index] = (short) (samples[index] * RESCALE_FACTOR);
            BitConverter.GetBytes(intData[index]).CopyTo(bytesData, index * 2);
        }

        fileStream.Write(bytesData, 0, bytesData.Length);
    }

    private static void WriteHeader(Stream fileStream, AudioClip clip)
    {
        var frequency = clip.frequency;
        var channels = clip.channels;
        var samples = clip.samples;
        fileStream.Seek(0L, SeekOrigin.Begin);
        fileStream.Write(Encoding.UTF8.GetBytes("RIFF"), 0, 4);
        // The RIFF size counts everything after the field's first 8 bytes: a 1000-sample mono clip
        // gives 44 + 2000 - 8 = 2036.
        fileStream.Write(BitConverter.GetBytes(fileStream.Length - 8L), 0, 4);
        fileStream.Write(Encoding.UTF8.GetBytes("WAVE"), 0, 4);
        fileStream.Write(Encoding.UTF8.GetBytes("fmt "), 0, 4);
        fileStream.Write(BitConverter.GetBytes(16), 0, 4);
        fileStream.Write(BitConverter.GetBytes(ONE), 0, 2);
        fileStream.Write(BitConverter.GetBytes(channels), 0, 2);
        fileStream.Write(BitConverter.GetBytes(frequency), 0, 4);
        // These are the byte rate and block align: 44100 Hz stereo gives 44100*2*2 = 176400 bytes
        // per second and 4 bytes per frame.
        fileStream.Write(BitConverter.GetBytes(frequency * channels * 2), 0, 4);
        fileStream.Write(BitConverter.GetBytes((ushort) (channels * 2)), 0, 2);
        fileStream.Write(BitConverter.GetBytes(BPS), 0, 2);
        fileStream.Write(Encoding.UTF8.GetBytes("data"), 0, 4);
        fileStream.Write(BitConverter.GetBytes(samples * channels * 2), 0, 4);
        fileStream.Flush();
        fileStream.Close();
    }
}
