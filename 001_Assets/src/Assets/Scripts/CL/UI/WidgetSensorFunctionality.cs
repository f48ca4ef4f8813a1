/*
 * Base behaviour for blocks that display sensor data. The shared chosenSensorData tuple records
 * whether a sensor is chosen and whether it is live or a loaded measurement. A sensor is attached
 * from the sensor list window, the list inside the block, or a stored measurement, or the same
 * live sensor is copied into a newly created block. Awake subscribes to SensorsController events
 * and registers with the current cell field, and OnDestroy undoes both. Init wires the buttons,
 * and subclasses supply the actual assignment, detaching and measurement behaviour.
 */
using System.Collections.Generic;
using Assets.Scripts.CL.Database;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public abstract class WidgetSensorFunctionality : MonoBehaviour, ISwitchableWithMeasurement
    {
        [SerializeField]
        protected LiveSensorListIntegratedAtBlock liveSensorList;
        
        private const string CONNECT_SENSOR = "newcl_label_1283";
        private const string CHOOSE_AND_ATTACH_SENSOR = "newcl_label_1282";

        protected ButtonWithExtendedGUIUpdate attachmentButton;
        protected ButtonWithExtendedGUIUpdate detachmentButton;
        protected ButtonWithExtendedGUIUpdate attachmentButtonInNewSubBlock;
        protected Button sensorParameterOpener;
        
        protected LiveSensorListWindowWithExit liveSensorsListWindow;
        
        /// <summary>
        /// This one instance is passed into every live ChosenSensorData this widget creates.
        /// </summary>
        protected MeasurementInWindowInfo measurementInWindow = new MeasurementInWindowInfo();
        /// <summary>
        /// Item1 is true once a live or loaded sensor is chosen, and Item2 is null while it is
        /// false. GetChosenSensorID and StartStopSensorDisplaying read Item2, so they need Item1 to
        /// be true.
        /// </summary>
        protected (bool, ChosenSensorData) chosenSensorData = (false, null);
        
        protected abstract BlockType blockType { get; }

        protected const int STOP_MEASUREMENT_TIMEOUT = 10000;
        protected const string SAVED_WITHOUT_MEASUMENT_LABEL = "newcl_label_1403";
        
        protected abstract void AssignLoadedGraph(bool withButtons);
        protected string GetChosenSensorID() => chosenSensorData.Item2.SensorData.ID;
        
        protected abstract void OnSensorStateChanged(ISensor sensor, bool state);
        protected abstract void OnSensorPortSwitched(ISensor sensor, int port, bool state);

        public abstract void StopMeasurement();

        public abstract void StartMeasurement();

        protected abstract void SwitchPause(SensorDataForWidget sensorDataForWidget);
        protected abstract void AssignSensor();

        public abstract void DetachSensor();

        protected abstract bool TryBlockContent();
        protected abstract bool IsSensorAttached(SensorDataForWidget sensorDataForWidget);
        public abstract bool TryStart();
        public abstract bool TryStop();

        /// <summary>
        /// With nothing chosen yet, the block starts with its in-block sensor list turned on.
        /// Subclasses that override Awake must call this base method, or the subscriptions and the
        /// registration will not happen.
        /// </summary>
        protected virtual void Awake()
        {
            SensorsController.Instance.OnSensorStateChanged += OnSensorStateChanged;
            SensorsController.Instance.OnSensorPortSwitched += OnSensorPortSwitched;
            
            SetNotInitializedStateToBlock(IsNoSensorAttached());
            
            AddSelfToList();
        }

        private bool IsNoSensorAttached() => !chosenSensorData.Item1;

        /// <summary>
        /// Needs Init to have set liveSensorsListWindow. Both attach callbacks and the current
        /// choice are passed, so the window can attach one sensor or several.
        /// </summary>
        private void OpenLiveSensorListWindow()
        {
            liveSensorsListWindow.GetNewSensor(PrepareAttachedSensorsList(), AttachLiveSensor, AttachLiveSensorsList,
                chosenSensorData);
        }

        /// <summary>
        /// Each managed sensor is paired with its ActiveHardwarePort as the channel. Only the pairs
        /// that the subclass's IsSensorAttached accepts are kept.
        /// </summary>
        private List<SensorDataForWidget> PrepareAttachedSensorsList()
        {
            List<SensorDataForWidget> sensorDatas = new List<SensorDataForWidget>();
            foreach (var sensor in SensorsController.ManagedInstance.Sensors)
            {
                SensorDataForWidget sensorData = new SensorDataForWidget(sensor.Value.ID, sensor.Value.ActiveHardwarePort);
                if (IsSensorAttached(sensorData))
                {
                    sensorDatas.Add(sensorData);
                }
            }
            return sensorDatas;
        }

        /// <summary>
        /// Buttons are wired first, and only then does TrySetButtonsState enable them to match the
        /// current choice.
        /// </summary>
        public void Init(ButtonWithExtendedGUIUpdate attachmentButton, ButtonWithExtendedGUIUpdate detachmentButton,
            ButtonWithExtendedGUIUpdate attachmentButtonInNewSubBlock, LiveSensorListWindowWithExit liveSensorsListWindow,
            Button sensorParameterOpener)
        {
            InitSensorParameterOpener(sensorParameterOpener);
            InitAttachmentButtons(attachmentButton, detachmentButton, attachmentButtonInNewSubBlock);
            InitLiveSensorWindow(liveSensorsListWindow);
            
            TrySetButtonsState();
        }

        protected void InitSensorParameterOpener(Button sensorParameterOpener)
        {
            this.sensorParameterOpener = sensorParameterOpener;
            // Clearing the listeners first stops repeated Init calls from stacking handlers on the
            // same button.
            this.sensorParameterOpener.onClick.RemoveAllListeners();
            this.sensorParameterOpener.onClick.AddListener(() =>
            {
                SensorParameterSetter.Instance.SetStateToWindow(true);
            });
        }

        protected void InitAttachmentButtons(ButtonWithExtendedGUIUpdate attachmentButton,
            ButtonWithExtendedGUIUpdate detachmentButton, ButtonWithExtendedGUIUpdate attachmentButtonInNewSubBlock)
        {
            this.attachmentButton = attachmentButton;
            this.detachmentButton = detachmentButton;
            this.attachmentButtonInNewSubBlock = attachmentButtonInNewSubBlock;
                
            attachmentButton.RemoveAllAndAddNewListener(OpenLiveSensorListWindow);
            detachmentButton.RemoveAllAndAddNewListener(DetachSensorAndUpdateUI);
            attachmentButtonInNewSubBlock.RemoveAllAndAddNewListener(AttachSensorInNewSubblockOne);
        }

        protected void InitLiveSensorWindow(LiveSensorListWindowWithExit liveSensorsListWindow)
        {
            this.liveSensorsListWindow = liveSensorsListWindow;
        }

        protected void ResetChosenSensorDatas() => chosenSensorData = (false, null);
        
        /// <summary>
        /// Used by a block created through AttachSensorInNewBlock. A live choice is built for the
        /// current session and assigned, and the in-block list is hidden. Unlike AttachLiveSensor,
        /// it does not refresh the button states.
        /// </summary>
        public void InitSensorWidgetAndStartImmediately(string sensorID, int channel)
        {
            ISensor sensor = SensorsController.Instance.GetSensor(sensorID);
            SensorDataForWidget sensorDatForWidget = new SensorDataForWidget(sensor.ID, channel);

            chosenSensorData = (true,
                new ChosenSensorData(true, DataRepository.Instance.CurrentSessionID, sensorDatForWidget,
                    measurementInWindow));
            
            AssignCurrentSensorInCurrentMode();
        }

        /// <summary>
        /// Replaces any earlier choice with a live sensor for the current session. It then assigns
        /// the sensor, updates the buttons and hides the in-block list.
        /// </summary>
        public void AttachLiveSensor(SensorDataForWidget sensorData)
        {
            chosenSensorData = (true,
                new ChosenSensorData(true, DataRepository.Instance.CurrentSessionID, sensorData, measurementInWindow));
            
            AssignSensorAndUpdateUI();
            SetNotInitializedStateToBlock(false);
        }

        /// <summary>
        /// Each item overwrites chosenSensorData, so after the loop only the last one stays chosen,
        /// although AssignSensor runs for every item. For example, with [A, B] the sensor is
        /// assigned for A and then for B, and B ends up chosen. An empty sequence changes nothing.
        /// </summary>
        public void AttachLiveSensorsList(IEnumerable<SensorDataForWidget> sensorDatas)
        {
            foreach (SensorDataForWidget sensorData in sensorDatas)
            {
                AttachLiveSensor(sensorData);
            }
        }

        /// <summary>
        /// The stored identifier is decoded into the two values ChosenSensorData takes. The choice
        /// is not live, so TrySetButtonsState disables the new-subblock button, and the buttons are
        /// only touched when withButtons is true.
        /// </summary>
        protected void AttachLoadedSensor(global::CL.UI.LoadedMeasurementUIData loadedSensorData, bool withButtons)
        {
            var measurementIdentifier =
                DataRepository.DecodeMeasurementIdentifier(loadedSensorData.LoadedMeasurementInfoData
                    .MeasurementIdentifier);
            
            chosenSensorData = (true,
                new ChosenSensorData(false, loadedSensorData.LoadedMeasurementInfoData, measurementIdentifier.Item1,
                    measurementIdentifier.Item2));

            AssignLoadedGraph(withButtons);
            if (withButtons)
            {
                TrySetButtonsState();
            }

            SetNotInitializedStateToBlock(false);
        }

        /// <summary>
        /// The subclass detaches first, so TryBlockContent and the button refresh already see the
        /// detached state.
        /// </summary>
        private void DetachSensorAndUpdateUI()
        {
            DetachSensor();
            
            TryBlockContent();
            TrySetButtonsState();
        }

        public void AttachSensors()
        {
            AttachOrDetachSensors(true);
        }

        public void DetachSensors()
        {
            AttachOrDetachSensors(false);
        }

        private void AttachOrDetachSensors(bool needToAttach)
        {
        }

        public void AttachSensorInNewSubblockOne()
        {
            AttachSensorInNewBlock();
        }

        /// <summary>
        /// Assigns the currently chosen sensor again in this same widget and hides the in-block
        /// list.
        /// </summary>
        public void AttachSensorInNewSubblockMany()
        {
            AssignSensorAndUpdateUI();
            SetNotInitializedStateToBlock(false);
        }
        
        private Block GetBlockPrefab() => PrefabHolder.Instance.GetPrefab(blockType);

        /// <summary>
        /// The new block is created under the canvas's blocks root and registered through
        /// CreateBlockByButton. It then receives this widget's sensor ID and channel. This needs a
        /// chosen sensor, which matches the button being enabled only while a live sensor is
        /// chosen.
        /// </summary>
        private void AttachSensorInNewBlock()
        {
            Block blockFromPrefab = Instantiate(GetBlockPrefab(), CanvasCL.Instance.GetBlocksRoot());

            CanvasCL.Instance.CreateBlockByButton(blockFromPrefab, "");
            blockFromPrefab.GetComponent<WidgetSensorFunctionality>().InitSensorWidgetAndStartImmediately(
                chosenSensorData.Item2.SensorData.ID, chosenSensorData.Item2.SensorData.Channel);
        }

        private void AssignSensorAndUpdateUI()
        {
            AssignSensor();
            
            TrySetButtonsState();
        }
        
        public void StartStopSensorDisplaying()
        {
            SwitchPause(chosenSensorData.Item2.SensorData);
        }

        private void AssignCurrentSensorInCurrentMode()
        {
            AssignSensor();
            SetNotInitializedStateToBlock(false);
        }

        /// <summary>
        /// The &amp;&amp; short-circuit keeps Item2 from being read while nothing is chosen.
        /// </summary>
        protected void TrySetButtonsState() => SetButtonsState(chosenSensorData.Item1 && chosenSensorData.Item2.IsLive);

        /// <summary>
        /// Detaching is enabled for any chosen sensor, live or loaded, but a new subblock only for
        /// a live one. The null-conditional calls keep this working before Init has set the
        /// buttons.
        /// </summary>
        protected virtual void SetButtonsState(bool isLiveSensorChosen)
        {
            detachmentButton?.SetStateToButton(chosenSensorData.Item1);
            attachmentButtonInNewSubBlock?.SetStateToButton(isLiveSensorChosen);
        }

        /// <summary>
        /// true shows the in-block list with both attach callbacks, and false hides it.
        /// </summary>
        protected virtual void SetNotInitializedStateToBlock(bool state)
        {
            if (state)
            {
                liveSensorList.TurnOnListAndSetCallbackOnChoosing(AttachLiveSensor, AttachLiveSensorsList);
            }
            else
            {
                liveSensorList.TurnOffList();
            }
        }

        /// <summary>
        /// Subclasses overriding this must call the base method so the event handlers and the
        /// cell-field registration are removed.
        /// </summary>
        public virtual void OnDestroy()
        {
            SensorsController.Instance.OnSensorStateChanged -= OnSensorStateChanged;
            SensorsController.Instance.OnSensorPortSwitched -= OnSensorPortSwitched;
            
            RemoveSelfFromList();
        }

        /// <summary>
        /// Registers this widget with the canvas's current cell field as an
        /// ISwitchableWithMeasurement.
        /// </summary>
        public void AddSelfToList()
        {
            CanvasCL.Instance.CurrentCellField.AddSwitchable(this);
        }

        public void RemoveSelfFromList()
        {
            CanvasCL.Instance.CurrentCellField.RemoveSwitchable(this);
        }
    }
}
