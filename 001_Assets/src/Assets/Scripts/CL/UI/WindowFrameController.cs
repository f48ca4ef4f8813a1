using System;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    /// <summary>
    /// State of the borderless desktop window: its size limits, whether it is maximized, and an
    /// event raised when its size changes.
    /// </summary>
    public class WindowFrameController : MonoBehaviour
    {
        public int widthLimit = 1024;
        public int heightLimit = 600;

        public bool maximized { get; private set; }

        public event Action WindowResized = () => { };

        public static WindowFrameController Instance { get; private set; }

        private int lastWidth;
        private int lastHeight;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else if (PreloaderContent.outOfAccount)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
                return;
            }

            lastWidth = Screen.width;
            lastHeight = Screen.height;
            UpdateMaximizedState();
        }

        private void Update()
        {
            if (Screen.width == lastWidth && Screen.height == lastHeight)
            {
                return;
            }

            lastWidth = Screen.width;
            lastHeight = Screen.height;
            UpdateMaximizedState();
            WindowResized();
        }

        /// <summary>
        /// A window that fills the display, or any full-screen mode, counts as maximized.
        /// </summary>
        private void UpdateMaximizedState()
        {
            maximized = Screen.fullScreenMode != FullScreenMode.Windowed
                        || (Screen.width >= Screen.currentResolution.width && Screen.height >= Screen.currentResolution.height);
        }
    }
}
