// Stand-in for AVPro Video (RenderHeads.Media.AVProVideo): a player that keeps its state (open, playing, time, finished) and advances with the engine's Time; the length comes from ffprobe where installed, else from an MP4 header, and ExtractFrameAsync hands on to ffmpeg where installed. Nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo
{
    public enum MediaPathType { AbsolutePathOrURL }

    public enum ErrorCode { None, LoadFailed, DecodeFailed }

    public class MediaPath
    {
        public MediaPathType PathType { get; }
        public string Path { get; }

        public MediaPath(string path, MediaPathType pathType)
        {
            Path = path;
            PathType = pathType;
        }
    }

    public class MediaPlayerEvent
    {
        public enum EventType { MetaDataReady, ReadyToPlay, Started, FirstFrameReady, FinishedPlaying, Closing, Error, Stalled, Unstalled }

        private readonly List<UnityAction<MediaPlayer, EventType, ErrorCode>> listeners = new List<UnityAction<MediaPlayer, EventType, ErrorCode>>();

        public void AddListener(UnityAction<MediaPlayer, EventType, ErrorCode> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<MediaPlayer, EventType, ErrorCode> call) => listeners.Remove(call);

        public void Invoke(MediaPlayer player, EventType type, ErrorCode error)
        {
            foreach (var call in listeners.ToArray()) call(player, type, error);
        }
    }

    public struct TimeRange
    {
        public double startTime;
        public double duration;

        public TimeRange(double startTime, double duration)
        {
            this.startTime = startTime;
            this.duration = duration;
        }

        public double StartTime => startTime;
        public double EndTime => startTime + duration;
        public double Duration => duration;
    }

    public class TimeRanges
    {
        private readonly List<TimeRange> ranges = new List<TimeRange>();
        public TimeRanges(params TimeRange[] ranges) => this.ranges.AddRange(ranges);
        public int Count => ranges.Count;
        public TimeRange this[int index] => ranges[index];
    }

    public interface IMediaInfo
    {
        double GetDuration();
    }

    public interface IMediaControl
    {
        bool CanPlay();
        bool IsPlaying();
        bool IsFinished();
        double GetCurrentTime();
        void Seek(double time);
        void SeekFast(double time);
        TimeRanges GetSeekableTimes();
    }

    public static class Helper
    {
        /// <summary>The span the seekable ranges cover; with none, 0 to the duration.</summary>
        public static TimeRange GetTimelineRange(double duration, TimeRanges seekable)
        {
            if (seekable == null || seekable.Count == 0) return new TimeRange(0, duration);
            double start = double.MaxValue, end = double.MinValue;
            for (int i = 0; i < seekable.Count; i++)
            {
                start = Math.Min(start, seekable[i].startTime);
                end = Math.Max(end, seekable[i].EndTime);
            }
            return new TimeRange(start, end - start);
        }

        /// <summary>"m:ss" or "h:mm:ss", with ".mmm" when asked.</summary>
        public static string GetTimeString(double timeSeconds, bool showMilliseconds = false)
        {
            if (double.IsNaN(timeSeconds) || double.IsInfinity(timeSeconds) || timeSeconds < 0) timeSeconds = 0;
            var t = TimeSpan.FromSeconds(timeSeconds);
            var text = t.Hours > 0 ? $"{t.Hours}:{t.Minutes:00}:{t.Seconds:00}" : $"{t.Minutes}:{t.Seconds:00}";
            return showMilliseconds ? text + "." + t.Milliseconds.ToString("000") : text;
        }
    }

    public class MediaPlayer : MonoBehaviour, IMediaControl, IMediaInfo
    {
        private readonly MediaPlayerEvent events = new MediaPlayerEvent();
        private string localPath;
        private double duration, currentTime;
        private bool canPlay, playing, finished, autoPlay, readyPending, failPending;

        public MediaPlayerEvent Events => events;
        public MediaPath MediaPath { get; private set; } = new MediaPath("", MediaPathType.AbsolutePathOrURL);
        public IMediaControl Control => this;
        public IMediaInfo Info => this;

        /// <summary>Opens the file; ReadyToPlay (or Error) is raised on the next frame while the player is active.</summary>
        public bool OpenMedia(MediaPathType pathType, string path, bool autoPlay = true)
        {
            CloseMedia();
            MediaPath = new MediaPath(path, pathType);
            this.autoPlay = autoPlay;
            localPath = FileUrl.ToLocalPath(path);
            duration = localPath != null && File.Exists(localPath) ? ProbeDuration(localPath) : -1;
            canPlay = duration > 0;
            readyPending = canPlay;
            failPending = !canPlay;
            return canPlay;
        }

        public void CloseMedia()
        {
            if (canPlay) events.Invoke(this, MediaPlayerEvent.EventType.Closing, ErrorCode.None);
            canPlay = playing = finished = readyPending = failPending = false;
            currentTime = 0;
            duration = 0;
        }

        public void Play()
        {
            if (!canPlay) return;
            if (finished) currentTime = 0;
            finished = false;
            playing = true;
            events.Invoke(this, MediaPlayerEvent.EventType.Started, ErrorCode.None);
        }

        public void Pause() => playing = false;

        public void Stop() => playing = false;

        private void Update()
        {
            if (readyPending)
            {
                readyPending = false;
                events.Invoke(this, MediaPlayerEvent.EventType.MetaDataReady, ErrorCode.None);
                events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
                events.Invoke(this, MediaPlayerEvent.EventType.FirstFrameReady, ErrorCode.None);
                if (autoPlay) Play();
            }
            if (failPending)
            {
                failPending = false;
                events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
            }
            if (!playing) return;
            currentTime += Time.deltaTime;
            if (currentTime >= duration)
            {
                currentTime = duration;
                playing = false;
                finished = true;
                events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
            }
        }

        bool IMediaControl.CanPlay() => canPlay;
        bool IMediaControl.IsPlaying() => playing;
        bool IMediaControl.IsFinished() => finished;
        double IMediaControl.GetCurrentTime() => currentTime;
        TimeRanges IMediaControl.GetSeekableTimes() => canPlay ? new TimeRanges(new TimeRange(0, duration)) : new TimeRanges();
        double IMediaInfo.GetDuration() => canPlay ? duration : 0;

        void IMediaControl.Seek(double time)
        {
            if (!canPlay || double.IsNaN(time)) return;
            currentTime = Math.Max(0, Math.Min(duration, time));
            finished = false;
        }

        void IMediaControl.SeekFast(double time) => ((IMediaControl)this).Seek(time);

        /// <summary>Grabs the frame at timeSeconds (-1: the current time) through ffmpeg; the callback gets null when it can't.</summary>
        public void ExtractFrameAsync(Texture2D target, Action<Texture2D> callback, double timeSeconds = -1, bool accurateSeek = true, int timeoutMs = 1000, int timeThresholdMs = 100)
        {
            var path = localPath;
            var at = timeSeconds < 0 ? currentTime : timeSeconds;
            var context = SynchronizationContext.Current;
            Task.Run(() => ExtractFrame(path, at)).ContinueWith(t =>
            {
                Action deliver = () =>
                {
                    if (t.Result == null) { callback?.Invoke(null); return; }
                    var texture = target ?? new Texture2D(2, 2);
                    callback?.Invoke(texture.LoadImage(t.Result) ? texture : null);
                };
                if (context != null) context.Post(_ => deliver(), null); else deliver();
            });
        }

        private static byte[] ExtractFrame(string path, double at)
        {
            if (path == null || !File.Exists(path) || ExternalTool.Find("ffmpeg") == null) return null;
            var png = Path.Combine(Path.GetTempPath(), "avpro-frame-" + Guid.NewGuid().ToString("N") + ".png");
            try
            {
                var code = ExternalTool.Run("ffmpeg", new[] { "-v", "error", "-y", "-ss", at.ToString(CultureInfo.InvariantCulture), "-i", path, "-frames:v", "1", png }, out _, out _);
                return code == 0 && File.Exists(png) ? File.ReadAllBytes(png) : null;
            }
            finally
            {
                if (File.Exists(png)) File.Delete(png);
            }
        }

        /// <summary>Length in seconds: ffprobe where installed, else the MP4/MOV movie header; -1 when unknown.</summary>
        private static double ProbeDuration(string path)
        {
            if (ExternalTool.Find("ffprobe") != null
                && ExternalTool.Run("ffprobe", new[] { "-v", "error", "-show_entries", "format=duration", "-of", "csv=p=0", path }, out var output, out _) == 0
                && double.TryParse(output.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                return seconds;
            // The movie header sits near the start or the end of the file.
            using (var file = File.OpenRead(path))
            {
                var size = (int)Math.Min(file.Length, 4 << 20);
                var head = new byte[size];
                file.ReadExactly(head, 0, size);
                var found = Mp4Duration(head);
                if (found > 0 || file.Length <= size) return found;
                file.Seek(-size, SeekOrigin.End);
                file.ReadExactly(head, 0, size);
                return Mp4Duration(head);
            }
        }

        private static double Mp4Duration(byte[] data)
        {
            for (int i = 4; i + 24 < data.Length; i++)
            {
                if (data[i] != 'm' || data[i + 1] != 'v' || data[i + 2] != 'h' || data[i + 3] != 'd') continue;
                int p = i + 4;
                bool v1 = data[p] == 1;
                p += v1 ? 20 : 12;
                if (p + (v1 ? 12 : 8) > data.Length) break;
                ulong timescale = ReadBE(data, p, 4), length = ReadBE(data, p + 4, v1 ? 8 : 4);
                return timescale == 0 ? -1 : (double)length / timescale;
            }
            return -1;
        }

        private static ulong ReadBE(byte[] data, int offset, int count)
        {
            ulong value = 0;
            for (int i = 0; i < count; i++) value = (value << 8) | data[offset + i];
            return value;
        }
    }
}
