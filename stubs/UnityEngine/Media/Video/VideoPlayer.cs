// Stand-in for the Unity engine: VideoPlayer. Nothing is decoded or shown: Prepare opens the local file of its
// url in the next frame and reads its length and frame count from the header; playback then runs in simulated
// Time, raising started, frameReady and loopPointReached as the engine does.
using System;
using System.IO;

namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;
        public event FrameReadyEventHandler frameReady;

        private bool m_Ticking;
        private bool m_Preparing;
        private bool m_Prepared;
        private bool m_Playing;
        private bool m_PlayWhenPrepared;
        private bool m_StartPending;
        private double m_Time;
        private long m_Frame = -1;
        private VideoFileInfo m_Info;
        private Texture2D m_Texture;

        public VideoRenderMode renderMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool sendFrameReadyEvents { get; set; }

        private string m_Url;

        public string url
        {
            get => m_Url;
            set
            {
                if (value == m_Url) return;
                m_Url = value;
                Unload();
            }
        }

        public bool isPrepared => m_Prepared;
        public bool isPlaying => m_Playing && m_Prepared;
        public double length => m_Info?.Length ?? 0;
        public ulong frameCount => m_Info?.FrameCount ?? 0;
        public float frameRate => (float)(m_Info?.FrameRate ?? 0);
        public double clockTime => m_Time;

        // The decoded picture: blank, of the video's size.
        public Texture texture => renderMode == VideoRenderMode.RenderTexture && targetTexture != null ? targetTexture : m_Texture;

        public double time
        {
            get => m_Time;
            set
            {
                m_Time = Math.Max(0, length > 0 ? Math.Min(value, length) : value);
                m_Frame = frameRate > 0 ? (long)(m_Time * frameRate) : m_Frame;
            }
        }

        public long frame
        {
            get => m_Frame;
            set
            {
                m_Frame = Math.Max(0, value);
                if (frameRate > 0) m_Time = m_Frame / (double)frameRate;
            }
        }

        public void Prepare()
        {
            if (m_Prepared || m_Preparing) return;
            m_Preparing = true;
            EnsureTicking();
        }

        public void Play()
        {
            if (!m_Prepared)
            {
                m_PlayWhenPrepared = true;
                Prepare();
                return;
            }
            if (m_Playing) return;
            m_Playing = true;
            m_StartPending = true;
            EnsureTicking();
        }

        public void Pause()
        {
            m_Playing = false;
            m_PlayWhenPrepared = false;
            if (!m_Prepared) Prepare();
        }

        public void Stop()
        {
            m_Playing = false;
            m_PlayWhenPrepared = false;
            Unload();
        }

        private void Unload()
        {
            m_Preparing = false;
            m_Prepared = false;
            m_Info = null;
            m_Time = 0;
            m_Frame = -1;
        }

        // ---- per frame ----

        private void EnsureTicking()
        {
            if (m_Ticking) return;
            m_Ticking = true;
            EngineLoop.Track(new AsyncOperation(), Step);
        }

        // One frame of the player; returns true when it has nothing more to do.
        private bool Step()
        {
            if (this == null) return m_Ticking = false;
            if (m_Preparing) FinishPrepare();
            if (m_Playing && m_Prepared && isActiveAndEnabled) Advance(Time.deltaTime);
            bool more = m_Preparing || (m_Playing && m_Prepared);
            m_Ticking = more;
            return !more;
        }

        private string MediaPath()
        {
            string path = m_Url;
            if (string.IsNullOrEmpty(path)) return null;
            if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                path = Uri.UnescapeDataString(path.Substring("file://".Length));
                while (path.StartsWith("//")) path = path.Substring(1);
            }
            return path;
        }

        private void FinishPrepare()
        {
            m_Preparing = false;
            string path = MediaPath();
            if (path == null || !File.Exists(path))
            {
                m_PlayWhenPrepared = false;
                Raise(() => errorReceived?.Invoke(this, "Can't play movie [" + (path ?? "") + "]"));
                return;
            }
            try
            {
                m_Info = VideoFileInfo.Read(path);
            }
            catch (IOException e)
            {
                m_PlayWhenPrepared = false;
                Raise(() => errorReceived?.Invoke(this, "Can't play movie [" + path + "]: " + e.Message));
                return;
            }
            m_Prepared = true;
            m_Frame = 0;
            if (m_Texture == null || m_Texture.width != m_Info.Width || m_Texture.height != m_Info.Height)
                m_Texture = new Texture2D(Math.Max(1, m_Info.Width), Math.Max(1, m_Info.Height), TextureFormat.RGBA32, false);
            Raise(() => prepareCompleted?.Invoke(this));
            if (m_PlayWhenPrepared && m_Prepared)
            {
                m_PlayWhenPrepared = false;
                m_Playing = true;
                m_StartPending = true;
            }
        }

        private void Advance(float deltaTime)
        {
            if (m_StartPending)
            {
                m_StartPending = false;
                Raise(() => started?.Invoke(this));
                if (sendFrameReadyEvents) Raise(() => frameReady?.Invoke(this, m_Frame));
                if (!m_Playing) return;
            }
            m_Time += deltaTime;
            if (length > 0 && m_Time >= length)
            {
                m_Time = length;
                m_Playing = false;
                Raise(() => loopPointReached?.Invoke(this));
            }
            long newFrame = frameRate > 0 ? Math.Min((long)(m_Time * frameRate), Math.Max(0, (long)frameCount - 1)) : m_Frame;
            if (newFrame != m_Frame)
            {
                m_Frame = newFrame;
                if (sendFrameReadyEvents) Raise(() => frameReady?.Invoke(this, m_Frame));
            }
        }

        // A handler's exception is logged, as the engine does, and the player goes on.
        private static void Raise(Action raise)
        {
            try { raise(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
