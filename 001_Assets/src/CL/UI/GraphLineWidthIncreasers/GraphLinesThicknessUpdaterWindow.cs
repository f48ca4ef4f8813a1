/*
 * Popup with three sliders for the thickness of dashed, axis and renderer lines. Owners supply
 * callbacks through InitActions. The slider listeners added in Start look up the current callback
 * on each change. Data-side updates move the sliders without raising callbacks, avoiding a
 * feedback loop. A watched button toggles the popup.
 */
using System;
using CL.UI.UIMechanics;
using UnityEngine;
using UnityEngine.UI;
using Slider = UnityEngine.UI.Slider;

namespace CL.UI.GraphLineWidthIncreasers
{
    public class GraphLinesThicknessUpdaterWindow : MonoBehaviour
    {
        [SerializeField] private Slider dashedLinesSlider;
        [SerializeField] private Slider axisLinesSlider;
        [SerializeField] private Slider rendererLineSlider;

        [SerializeField] private PopupWindow popupWindow;
        [SerializeField] private ButtonInteractionWatcher buttonInteractionWatcher;

        /// <summary>
        /// The callbacks default to no-op lambdas, so slider changes made before InitActions do
        /// nothing.
        /// </summary>
        private event Action<float> onAxisLinesScrollUpdated = _ => { };
        private event Action<float> onDashedLinesScrollUpdated = _ => { };
        private event Action<float> onRendererLineScrollUpdated = _ => { };

        public void InitActions(Action<float> OnAxisLinesScrollUpdated, Action<float> OnDashedLinesScrollUpdated, Action<float> OnRendererLineScrollUpdated)
        {
            onAxisLinesScrollUpdated = OnAxisLinesScrollUpdated;
            onDashedLinesScrollUpdated = OnDashedLinesScrollUpdated;
            onRendererLineScrollUpdated = OnRendererLineScrollUpdated;
        }

        public void UnsubscribeSlidersFromActions()
        {
            dashedLinesSlider.onValueChanged.RemoveAllListeners();
            axisLinesSlider.onValueChanged.RemoveAllListeners();
            rendererLineSlider.onValueChanged.RemoveAllListeners();
            // Both the slider listeners and the callbacks are removed. The listeners are added
            // only in Start, so after this the sliders stay disconnected even if InitActions is
            // called again.
            onAxisLinesScrollUpdated = _ => { };
            onDashedLinesScrollUpdated = _ => { };
            onRendererLineScrollUpdated = _ => { };
        }

        private void Awake()
        {
            // The watcher's click toggles the popup through UpdateWindowState.
            buttonInteractionWatcher.InitClickAction(UpdateWindowState);
        }

        private void Start()
        {
            InitSliders();
        }

        private void InitSliders()
        {
            // Each lambda reads the callback field when it is invoked, so callbacks set by
            // InitActions before or after Start both take effect.
            dashedLinesSlider.onValueChanged.AddListener((value) => onDashedLinesScrollUpdated(value));
            axisLinesSlider.onValueChanged.AddListener((value) => onAxisLinesScrollUpdated(value));
            rendererLineSlider.onValueChanged.AddListener((value) => onRendererLineScrollUpdated(value));

            dashedLinesSlider.interactable = true;
            axisLinesSlider.interactable = true;
            rendererLineSlider.interactable = true;
        }

        public void OnRenderThicknessUpdatedFromData(float thickness)
        {
            // SetValueWithoutNotify moves the slider to the value from data without calling the
            // renderer callback.
            rendererLineSlider.SetValueWithoutNotify(thickness);
        }

        public void OnAxisThicknessUpdatedFromData(float thickness)
        {
            axisLinesSlider.SetValueWithoutNotify(thickness);
        }

        public void OnDashedLinesThicknessUpdatedFromData(float thickness)
        {
            dashedLinesSlider.SetValueWithoutNotify(thickness);
        }

        private void UpdateWindowState()
        {
            popupWindow.UpdateStateOfWindow();
        }

        public void TurnOffWindow()
        {
            popupWindow.TurnOffWindow();
        }

        private void OnDestroy()
        {
            dashedLinesSlider.onValueChanged.RemoveAllListeners();
            axisLinesSlider.onValueChanged.RemoveAllListeners();
            rendererLineSlider.onValueChanged.RemoveAllListeners();
        }
    }
}
