// Stand-in for the Unity engine: WebCamTexture and WebCamDevice. This machine has no camera: the device list
// is empty and Play on an unknown device logs an error and does not start.
using System;

namespace UnityEngine
{
    public struct WebCamDevice
    {
        internal string m_Name;
        internal bool m_IsFrontFacing;

        public string name => m_Name;
        public bool isFrontFacing => m_IsFrontFacing;
    }

    public class WebCamTexture : Texture
    {
        private bool m_Playing;
        private Color32[] m_Pixels;

        public static WebCamDevice[] devices => new WebCamDevice[0];

        // The requested size and rate are not kept: no camera can deliver them here.
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            this.deviceName = deviceName;
            // Until a camera delivers frames the engine reports a 16x16 texture.
            m_Width = 16;
            m_Height = 16;
        }

        public string deviceName { get; set; }
        public bool isPlaying => m_Playing;
        public int videoRotationAngle => 0;
        public bool videoVerticallyMirrored => false;

        public void Play()
        {
            WebCamDevice[] all = devices;
            bool found = all.Length > 0 && (string.IsNullOrEmpty(deviceName) || Array.Exists(all, d => d.name == deviceName));
            if (!found)
            {
                Debug.LogError("Cannot start webcam: " + (all.Length == 0 ? "no webcam device" : "device '" + deviceName + "' not found") + ".");
                return;
            }
            m_Playing = true;
        }

        public void Pause() => m_Playing = false;
        public void Stop() => m_Playing = false;

        internal override Color32[] ReadAllPixels()
        {
            if (m_Pixels == null || m_Pixels.Length != m_Width * m_Height) m_Pixels = new Color32[m_Width * m_Height];
            return m_Pixels;
        }

        public Color GetPixel(int x, int y) => ReadAllPixels()[Math.Clamp(y, 0, m_Height - 1) * m_Width + Math.Clamp(x, 0, m_Width - 1)];

        public Color[] GetPixels()
        {
            Color32[] px = ReadAllPixels();
            var result = new Color[px.Length];
            for (int i = 0; i < px.Length; i++) result[i] = px[i];
            return result;
        }

        public Color32[] GetPixels32() => (Color32[])ReadAllPixels().Clone();
        public Color32[] GetPixels32(Color32[] colors)
        {
            Color32[] px = ReadAllPixels();
            if (colors == null || colors.Length != px.Length) return (Color32[])px.Clone();
            Array.Copy(px, colors, px.Length);
            return colors;
        }
    }
}
