/*
 * Binds the graph sensor block's buttons to actions. Init runs the base widget setup, then gives
 * each button a handler that is either a method on Components or a window opener in this class,
 * and finally passes this view to Components.Init. Picking a virtual graph type in the window
 * comes back through OnVirtualTypeChosen, which hands the type's parameter to the sensor logic.
 * OnDestroy clears that logic's actions.
 */
#region

using System;
using static Assets.Scripts.CL.GraphRendering.GraphRendererVirtual;
using Assets.Scripts.CL.UI;
using UnityEngine;
using UnityEngine.Assertions;

#endregion

namespace Assets.Scripts.CL
{
    public class GraphSensorView : SensorWidgetView<GraphComponents, GraphBlock, GraphSensorFunctionality>
    {
        /// <summary>
        /// Serialized fields are assigned in the Unity inspector. Some of them, such as the
        /// attachment-session, full-screen and slices-to-table/graph buttons, have no accessor and
        /// are only bound in Init.
        /// </summary>
        [SerializeField] private ButtonWithExtendedGUIUpdate detachAllGraphsButton;
        [SerializeField] private ColorComponentConfiguration colorComponent;
        [SerializeField] private ButtonWithExtendedGUIUpdate attachmentSessionButton;
        [SerializeField] private ButtonWithExtendedGUIUpdate blockButtonsVisibilityUpdater;
        [SerializeField] private ButtonWithExtendedGUIUpdate graphMeasurementsToTableButton;
        [SerializeField] private ButtonWithExtendedGUIUpdate changeSlopeButton;
        [SerializeField] private ButtonWithExtendedGUIUpdate addVirtualGraphButton;
        [SerializeField] private ButtonWithExtendedGUIUpdate expandToFullScreenButton;
        [SerializeField] private ButtonWithExtendedGUIUpdate slicesToNewBlockButton;
        [SerializeField] private ButtonWithExtendedGUIUpdate slicesToTableButton;
        [SerializeField] private ButtonWithExtendedGUIUpdate slicesToGraphButton;
        [SerializeField] private ButtonWithExtendedGUIUpdate oscilloscopeSettingsButton;
        /// <summary>
        /// Read-only accessors expose buttons from the inspector and from the base class without
        /// letting callers replace them.
        /// </summary>
        public DefaultSensorBlockButtons DefaultButtons => defaultSensorBlockButtons;

        public SensorLockerButtons SensorLockerButtons => sensorLockerButtons;
        public ButtonWithExtendedGUIUpdate DetachAllGraphs => detachAllGraphsButton;
        public ColorComponentConfiguration Color => colorComponent;
        public ButtonWithExtendedGUIUpdate ButtonsVisibilityUpdater => blockButtonsVisibilityUpdater;
        public ButtonWithExtendedGUIUpdate ToTable => graphMeasurementsToTableButton;
        public ButtonWithExtendedGUIUpdate SlopeSwitch => changeSlopeButton;
        public ButtonWithExtendedGUIUpdate OscilloscopeSettings => oscilloscopeSettingsButton;
        public ButtonWithExtendedGUIUpdate AddVirtualGraphButton => addVirtualGraphButton;
        public ButtonWithExtendedGUIUpdate SlicesToNewBlock => slicesToNewBlockButton;

        public override void Init(GraphComponents entity)
        {
            // Runs the shared sensor-widget setup before any of this view's own bindings, which
            // read Components.
            base.Init(entity);

            // InitDetachmentButton resolves to this class's override, which sends the detach
            // button to Components.DetachSensor.
            InitSensorParameterButton();
            InitAttachmentButton();
            InitDetachmentButton();
            InitDetachAllGraphsButton();
            InitSlicesToBlocksButtons();
            InitExpandToFullScreenButton();

            // These two buttons open windows handled in this view instead of calling Components
            // directly.
            attachmentSessionButton.RemoveAllAndAddNewListener(OpenLoadedSensorListWindow);
            addVirtualGraphButton.RemoveAllAndAddNewListener(OpenVirtualGraphsWindow);

            // Components receives this view last, after every button already has its handler.
            Components.Init(this);
        }

        private void InitDetachAllGraphsButton()
        {
            detachAllGraphsButton.RemoveAllAndAddNewListener(Components.DetachAllSensors);
        }

        private void InitSlicesToBlocksButtons()
        {
            slicesToTableButton.RemoveAllAndAddNewListener(Components.SlicesToTable);
            slicesToGraphButton.RemoveAllAndAddNewListener(Components.SlicesToGraph);
        }

        private void InitExpandToFullScreenButton()
        {
            expandToFullScreenButton.RemoveAllAndAddNewListener(Components.ExpandToFullScreen);
        }

        protected override void InitDetachmentButton()
        {
            defaultSensorBlockButtons.DetachmentButton.RemoveAllAndAddNewListener(Components.DetachSensor);
        }

        private void OpenVirtualGraphsWindow()
        {
            // Passes OnVirtualTypeChosen as the callback for the choice made in the window.
            VirtualRenderersWindow.Instance.OpenWindow(OnVirtualTypeChosen);
        }

        /// <summary>
        /// SMA sends parameter to AddSMA and Integral sends it to AddIntegralRenderer, both through
        /// TryInvokeOnSensorLogic. Any other enum value throws ArgumentOutOfRangeException, so a
        /// new VirtualGraphType needs its own case here.
        /// </summary>
        private void OnVirtualTypeChosen(VirtualGraphType type, int parameter)
        {
            switch (type)
            {
                case VirtualGraphType.SMA:
                    Components.TryInvokeOnSensorLogic(graphFunc => { graphFunc.AddSMA(parameter); });

                    break;
                case VirtualGraphType.Integral:
                    Components.TryInvokeOnSensorLogic(graphFunc =>
                        graphFunc.AddIntegralRenderer(parameter)
                    );

                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Unity calls OnDestroy when the object is destroyed. ResetActions goes through the same
        /// TryInvoke wrapper as the graph additions.
        /// </summary>
        private void OnDestroy()
        {
            Components.TryInvokeOnSensorLogic(sensorFunc => { sensorFunc.ResetActions(); });
        }
    }
}
