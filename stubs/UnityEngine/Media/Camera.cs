// Stand-in for the Unity engine: Camera with a plain orthographic mapping between world, viewport and screen
// (the camera looks along +z from its position; its rotation is not applied). Render draws nothing.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        public static Camera main =>
            Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));



        /// <summary>
        /// A new camera starts orthographic in this stub. A camera added in Unity starts in
        /// perspective mode, using the field of view below.
        /// </summary>
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public int pixelWidth => (int)(rect.width * (targetTexture != null ? targetTexture.width : Screen.width));
        public int pixelHeight => (int)(rect.height * (targetTexture != null ? targetTexture.height : Screen.height));
        public Rect pixelRect => new Rect(rect.x * (targetTexture != null ? targetTexture.width : Screen.width),
                                          rect.y * (targetTexture != null ? targetTexture.height : Screen.height), pixelWidth, pixelHeight);
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        // Half the view's size in world units at the given distance in front of the camera.
        private Vector2 HalfExtents(float distance)
        {
            float halfHeight = orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(halfHeight * aspect, halfHeight);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            Vector2 half = HalfExtents(position.z);
            return new Vector3(cam.x + (position.x * 2f - 1f) * half.x, cam.y + (position.y * 2f - 1f) * half.y, cam.z + position.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            float distance = position.z - cam.z;
            Vector2 half = HalfExtents(distance);
            return new Vector3(half.x != 0f ? ((position.x - cam.x) / half.x + 1f) * 0.5f : 0.5f,
                               half.y != 0f ? ((position.y - cam.y) / half.y + 1f) * 0.5f : 0.5f, distance);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.width != 0f ? (position.x - r.x) / r.width : 0f, r.height != 0f ? (position.y - r.y) / r.height : 0f, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        // The world box the camera sees, between its clip planes.
        internal Bounds ViewBounds()
        {
            var b = new Bounds(ViewportToWorldPoint(new Vector3(0f, 0f, nearClipPlane)), Vector3.zero);
            b.Encapsulate(ViewportToWorldPoint(new Vector3(1f, 1f, farClipPlane)));
            b.Encapsulate(ViewportToWorldPoint(new Vector3(0f, 0f, farClipPlane)));
            b.Encapsulate(ViewportToWorldPoint(new Vector3(1f, 1f, nearClipPlane)));
            return b;
        }

        // Nothing is drawn; a target texture is cleared to the background colour when the flags say so.
        public void Render()
        {
            if (targetTexture == null || (clearFlags != CameraClearFlags.SolidColor && clearFlags != CameraClearFlags.Skybox)) return;
            RenderTexture previous = RenderTexture.active;
            RenderTexture.active = targetTexture;
            GL.Clear(true, true, backgroundColor);
            RenderTexture.active = previous;
        }
    }
}
