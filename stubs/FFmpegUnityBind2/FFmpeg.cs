// Stand-in for FFmpeg Unity Bind 2 (the parts not vendored in 001_Assets/src/FFmpegUnityBind2): FFmpeg.Execute hands the command on to an installed `ffmpeg` process and reports through the handlers on the caller's (main) thread; without ffmpeg it reports failure the same way.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using System.Globalization;
using System.Threading;
using UnityEngine;
using FFmpegUnityBind2.Components;

namespace FFmpegUnityBind2
{
    public interface IFFmpegCallbacksHandler
    {
        void OnStart(long executionId);
        void OnLog(long executionId, string message);
        void OnWarning(long executionId, string message);
        void OnError(long executionId, string message);
        void OnSuccess(long executionId);
        void OnCanceled(long executionId);
        void OnFail(long executionId);
        void OnFinish(long executionId);
    }

    /// <summary>Base for components that take FFmpeg callbacks; every callback is logged.</summary>
    public abstract class FFmpegCallbacksHandlerBase : MonoBehaviour, IFFmpegCallbacksHandler
    {
        public virtual void OnStart(long executionId) => Debug.Log($"FFmpeg {executionId}: started.");
        public virtual void OnLog(long executionId, string message) => Debug.Log($"FFmpeg {executionId}: {message}");
        public virtual void OnWarning(long executionId, string message) => Debug.LogWarning($"FFmpeg {executionId}: {message}");
        public virtual void OnError(long executionId, string message) => Debug.LogError($"FFmpeg {executionId}: {message}");
        public virtual void OnSuccess(long executionId) => Debug.Log($"FFmpeg {executionId}: success.");
        public virtual void OnCanceled(long executionId) => Debug.Log($"FFmpeg {executionId}: canceled.");
        public virtual void OnFail(long executionId) => Debug.LogError($"FFmpeg {executionId}: failed.");
        public virtual void OnFinish(long executionId) => Debug.Log($"FFmpeg {executionId}: finished.");
    }

    public class FFmpegProcess
    {
        public long Id { get; }
        public string Command { get; }
        internal Process Process;
        internal volatile bool Canceled;

        internal FFmpegProcess(long id, string command)
        {
            Id = id;
            Command = command;
        }
    }

    public static class FFmpeg
    {
        private static long lastId;
        private static readonly Dictionary<long, FFmpegProcess> running = new Dictionary<long, FFmpegProcess>();

        /// <summary>Runs `ffmpeg {command}`; handlers get OnStart, OnLog per line, then OnSuccess/OnFail/OnCanceled and OnFinish.</summary>
        public static FFmpegProcess Execute(string command, params IFFmpegCallbacksHandler[] handlers)
        {
            var execution = new FFmpegProcess(Interlocked.Increment(ref lastId), command);
            var context = SynchronizationContext.Current;
            void Report(Action<IFFmpegCallbacksHandler> call)
            {
                SendOrPostCallback each = _ => { foreach (var h in handlers ?? Array.Empty<IFFmpegCallbacksHandler>()) call(h); };
                if (context != null) context.Post(each, null); else each(null);
            }

            var exe = ExternalTool.Find("ffmpeg");
            Report(h => h.OnStart(execution.Id));
            if (exe == null)
            {
                Report(h => h.OnError(execution.Id, "ffmpeg is not installed on this machine."));
                Report(h => h.OnFail(execution.Id));
                Report(h => h.OnFinish(execution.Id));
                return execution;
            }

            var info = new ProcessStartInfo(exe, command) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true, CreateNoWindow = true };
            execution.Process = new Process { StartInfo = info, EnableRaisingEvents = true };
            execution.Process.ErrorDataReceived += (_, e) => { if (e.Data != null) Report(h => h.OnLog(execution.Id, e.Data)); };
            execution.Process.Exited += (_, __) =>
            {
                execution.Process.WaitForExit();
                lock (running) running.Remove(execution.Id);
                if (execution.Canceled) Report(h => h.OnCanceled(execution.Id));
                else if (execution.Process.ExitCode == 0) Report(h => h.OnSuccess(execution.Id));
                else
                {
                    Report(h => h.OnError(execution.Id, "ffmpeg exited with code " + execution.Process.ExitCode));
                    Report(h => h.OnFail(execution.Id));
                }
                Report(h => h.OnFinish(execution.Id));
            };
            lock (running) running[execution.Id] = execution;
            execution.Process.Start();
            execution.Process.BeginErrorReadLine();
            execution.Process.BeginOutputReadLine();
            return execution;
        }

        public static void Cancel(long executionId)
        {
            FFmpegProcess execution;
            lock (running) running.TryGetValue(executionId, out execution);
            if (execution == null) return;
            execution.Canceled = true;
            try { execution.Process.Kill(); } catch (InvalidOperationException) { }
        }
    }
}

namespace FFmpegUnityBind2.Components
{
    public enum RecAudioSource { None, Mic, System }
}

namespace FFmpegUnityBind2.Internal
{
    /// <summary>One captured frame: raw RGB24 bytes, written to the cache as frame_{Index}.rgb.</summary>
    public class Frame
    {
        public int Index;
        public byte[] RawData;
    }

    /// <summary>The ffmpeg arguments that join raw RGB24 frames (and a WAV track) into an H.264 MP4.</summary>
    public class RGBToVideo
    {
        public string InputPathFormat { get; }
        public string InputAudioPath { get; }
        public string OutputPath { get; }
        public Vector2Int Resolution { get; }
        public float FPS { get; }
        public float TotalTime { get; }
        public RecAudioSource AudioSource { get; }
        public int CRF { get; }

        public RGBToVideo(string inputPathFormat, string inputAudioPath, string outputPath, Vector2Int resolution, float fps, float totalTime, RecAudioSource audioSource, int crf)
        {
            InputPathFormat = inputPathFormat;
            InputAudioPath = inputAudioPath;
            OutputPath = outputPath;
            Resolution = resolution;
            FPS = fps;
            TotalTime = totalTime;
            AudioSource = audioSource;
            CRF = crf;
        }

        public override string ToString()
        {
            var c = CultureInfo.InvariantCulture;
            var audio = AudioSource != RecAudioSource.None;
            // Texture rows run bottom-up, so the picture is flipped back.
            return "-y -f rawvideo -pix_fmt rgb24 -s " + Resolution.x + "x" + Resolution.y
                + " -framerate " + FPS.ToString("0.###", c) + " -i \"" + InputPathFormat + "\""
                + (audio ? " -i \"" + InputAudioPath + "\"" : "")
                + " -vf vflip -c:v libx264 -crf " + CRF + " -pix_fmt yuv420p"
                + (audio ? " -c:a aac -shortest" : "")
                + " -t " + TotalTime.ToString("0.###", c) + " \"" + OutputPath + "\"";
        }
    }
}
