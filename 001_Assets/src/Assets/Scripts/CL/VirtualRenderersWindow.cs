/*
 * A window that lets the user add a virtual graph. OpenWindow stores a callback, and each add
 * button passes the chosen graph type and its parameter to it, then closes. The SMA parameter
 * comes from a text field.
 */
using System;
using UnityEngine;
using TMPro;

namespace Assets.Scripts.CL
{
    public class VirtualRenderersWindow : MonoBehaviour
    {
        [SerializeField]
        private GameObject window;
        [SerializeField]
        private TMP_InputField smaWindowSizeInput;

        public static VirtualRenderersWindow Instance { get; private set; }

        private const int DEFAULT_SMA_WINDOW = 20;

        /// <summary>
        /// Kept after Close and replaced by the next OpenWindow; before the first OpenWindow it is
        /// null, and the add buttons only close the window.
        /// </summary>
        private Action<GraphRendering.GraphRendererVirtual.VirtualGraphType, int> onTypeChosen;

        void Awake()
        {
            SingletonHelper.TrySetInstance(Instance, this, newInstance => Instance = newInstance);
        }

        public void OpenWindow(Action<GraphRendering.GraphRendererVirtual.VirtualGraphType, int> onRendererChosen)
        {
            onTypeChosen = onRendererChosen;
            window.SetActive(true);
        }

        public void TryAddSMA()
        {
            var smaSigma = GetSMAWindow();
            onTypeChosen?.Invoke(GraphRendering.GraphRendererVirtual.VirtualGraphType.SMA, smaSigma);
            Close();
        }

        public void TryAddIntegralRenderer()
        {
            // The integral graph takes no parameter, so 0 is passed.
            onTypeChosen?.Invoke(GraphRendering.GraphRendererVirtual.VirtualGraphType.Integral, 0);
            Close();
        }

        /// <summary>
        /// Text that is not an integer, and any value of 0 or less, falls back to 20: "abc" and
        /// "-5" give 20, while "7" gives 7.
        /// </summary>
        private int GetSMAWindow()
        {
            if (!int.TryParse(smaWindowSizeInput.text, out int windowSize))
            {
                return DEFAULT_SMA_WINDOW;
            }
            if (windowSize <= 0)
            {
                return DEFAULT_SMA_WINDOW;
            }
            return windowSize;
        }

        public void Close()
        {
            window.SetActive(false);
        }
    }
}
