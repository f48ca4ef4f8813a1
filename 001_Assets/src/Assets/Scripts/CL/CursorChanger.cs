using System;
using UnityEngine;

namespace Assets.Scripts.CL
{
    /// <summary>
    /// Sets the mouse cursor of the lab canvas. While a drag or resize locks the cursor, hover
    /// changes (TrySetCursor...) are refused until the lock is released.
    /// </summary>
    public class CursorChanger : MonoBehaviour
    {
        public enum CursorType
        {
            Default,
            OpenHand,
            CloseHand,
            Cross
        }

        [Serializable]
        private class CursorTexture
        {
            public CursorType type;
            public Texture2D texture;
            public Vector2 hotspot;
        }

        public static CursorChanger Instance { get; private set; }

        [SerializeField] private CursorTexture[] cursors = new CursorTexture[0];

        public CursorType Current { get; private set; } = CursorType.Default;

        private bool locked;

        private void Awake()
        {
            if (Instance == null || PreloaderContent.outOfAccount)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Sets the cursor whatever the lock, and locks (or releases) it.
        /// </summary>
        public void SetCursorWithLocking(CursorType type, bool isLocked)
        {
            SetCursor(type);
            locked = isLocked;
        }

        public bool TrySetCursor(CursorType type)
        {
            if (locked)
            {
                return false;
            }

            SetCursor(type);
            return true;
        }

        /// <summary>
        /// The callback runs only when the cursor was changed.
        /// </summary>
        public void TrySetCursorWithCallback(CursorType type, Action callback)
        {
            if (TrySetCursor(type))
            {
                callback?.Invoke();
            }
        }

        private void SetCursor(CursorType type)
        {
            Current = type;
            var cursor = Array.Find(cursors, item => item.type == type);
            // Default, or a type without a texture, is the system cursor.
            Cursor.SetCursor(cursor?.texture, cursor?.hotspot ?? Vector2.zero, CursorMode.ForceSoftware);
        }
    }
}
