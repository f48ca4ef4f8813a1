using Assets.Scripts.CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL
{
    /// <summary>
    /// Base view of a sensor widget's settings: wires the sensor parameter, attach, detach, lock
    /// and loaded measurement buttons to the widget's components C and their sensor logic F.
    /// </summary>
    public abstract class SensorWidgetView<C, B, F> : MonoBehaviour, IEntityView<C>
        where C : SensorWidgetComponents<B, F>
        where B : Block
        where F : WidgetSensorFunctionality
    {
        [SerializeField] protected DefaultSensorBlockButtons defaultSensorBlockButtons;
        [SerializeField] protected SensorLockerButtons sensorLockerButtons;
        [SerializeField] private LiveSensorListWindowWithCanvasOverlay liveSensorListWindow;

        protected C Components { get; private set; }

        public virtual void Init(C entity)
        {
            Components = entity;
        }

        public void InitAndActivateView(C entity)
        {
            Init(entity);
            ActivateView();
        }

        public void ActivateView()
        {
            gameObject.SetActive(true);
        }

        public void DeactivateView()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// The parameter window is opened for this block, which keeps the chosen sampling.
        /// </summary>
        protected void InitSensorParameterButton()
        {
            defaultSensorBlockButtons.SensorParameterOpener.onClick.RemoveAllListeners();
            defaultSensorBlockButtons.SensorParameterOpener.onClick.AddListener(() =>
                SensorParameterSetter.Instance.InitAndTurnOnWindow(Components.GetBlockId()));
        }

        protected void InitAttachmentButton()
        {
            defaultSensorBlockButtons.AttachmentButton.RemoveAllAndAddNewListener(() =>
                liveSensorListWindow.OpenWindow(Components));
        }

        /// <summary>
        /// Detaches the last attached sensor; a widget left with none shows its sensor list again.
        /// </summary>
        protected virtual void InitDetachmentButton()
        {
            defaultSensorBlockButtons.DetachmentButton.RemoveAllAndAddNewListener(() =>
                Components.TryInvokeOnSensorLogic(sensorFunc =>
                {
                    sensorFunc.DetachLastSensorAndUpdateUI();
                    if (sensorFunc.IsNoSensorAttached())
                    {
                        Components.SetNotInitializedStateToBlock(true);
                    }
                }));
        }

        public void InitLockerButtons(SensorLocker sensorLocker)
        {
            sensorLockerButtons.InitLockerButtons(sensorLocker);
        }

        /// <summary>
        /// A measurement chosen in the library is attached to this widget.
        /// </summary>
        protected void OpenLoadedSensorListWindow()
        {
            LoadedSensorsListWindow.Instance.OpenWindowAndSetCallbackOnChoosingMeasurement(uiData =>
                Components.AttachLoadedMeasurement(uiData.LoadedMeasurementInfoData));
        }
    }
}
