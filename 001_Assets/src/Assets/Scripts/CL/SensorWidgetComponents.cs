/*
 * Widget components for blocks driven by sensor logic. They attach live sensors, loaded or
 * reported measurements, and locked sensors to the serialized sensor functionality. They also
 * toggle a not-initialized state that shows either the live sensor chooser or, in report mode, a
 * no-measurement panel. Start picks the initial state from whether a sensor is attached and then
 * subscribes to SensorsController events; OnDestroy removes those subscriptions. Event handlers
 * and measurement loading go through the TryInvoke helpers, which skip the action and return a
 * false flag when HasSensorLogic is false. The SensorLocker created in Awake holds sensor codes
 * that are attached again once those sensors are found.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Assets.Scripts.CL.Database;
using Assets.Scripts.CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public abstract class SensorWidgetComponents<B,S> : WidgetComponentsTyped<B>, ISensorLockable 
        where B: Block
        where S: WidgetSensorFunctionality
    {
        [Header("Логика сенсора")]
        [SerializeField] protected S widgetSensorFunctionality;

        [SerializeField] private LiveSensorListIntegratedAtBlock liveSensorList;
        [SerializeField] private GameObject noMeasurementFoundPanel;

        /// <summary>
        /// Created in Awake right after base.Awake, so it exists before Start, OnDestroy and the
        /// locking methods use it.
        /// </summary>
        private SensorLocker sensorLocker;
        public SensorLocker SensorLocker => sensorLocker;

        protected override void Awake()
        {
            base.Awake();
            sensorLocker = new SensorLocker(this);
        }

        private void Start()
        {
            // Starts as true, so a block without sensor logic, whose lambda never runs, begins in
            // the not-initialized state.
            var notInitialized = true;
            
            TryInvokeOnSensorLogic(sensorFunc =>
            {
                notInitialized = sensorFunc.IsNoSensorAttached();
            });

            SetNotInitializedStateToBlock(notInitialized);

            // These subscriptions are made on the SensorsController singleton and removed again in
            // OnDestroy.
            SubscribeToSensorChanges();
        }

        private void OnDestroy()
        {
            UnSubscribeFromSensorChanges();
            // Also releases the locker's chosen-block state, the same way OnBlockUnchosen does.
            sensorLocker.OnBlockUnchosen();
        }

        private void SubscribeToSensorChanges()
        {
            SensorsController.Instance.OnSensorStateChanged += OnSensorStateChanged;
            SensorsController.Instance.OnSensorPortSwitched += OnSensorPortSwitched;
        }

        private void UnSubscribeFromSensorChanges()
        {
            SensorsController.Instance.OnSensorStateChanged -= OnSensorStateChanged;
            SensorsController.Instance.OnSensorPortSwitched -= OnSensorPortSwitched;
        }

        /// <summary>
        /// Only the first element of the tuple returned by the functionality is used. When it is
        /// true, the block becomes not-initialized if the sensor went off and initialized if it
        /// came on. For example, state false with Item1 true calls
        /// SetNotInitializedStateToBlock(true).
        /// </summary>
        private void OnSensorStateChanged(ISensor sensor, bool state)
        {
            TryInvokeOnSensorLogic(graphFunc =>
            {
                if (graphFunc.OnSensorStateChanged(sensor, state).Item1)
                {
                    SetNotInitializedStateToBlock(!state);
                }
            });
        }
        
        /// <summary>
        /// Port switches are forwarded without changing the block's initialized state.
        /// </summary>
        private void OnSensorPortSwitched(ISensor sensor, int port, bool state)
        {
            TryInvokeOnSensorLogic(graphFunc =>
            {
                graphFunc.OnSensorPortSwitched(sensor, port, state);
            });
        }
        
        public override void OnBlockUnchosen()
        {
            sensorLocker.OnBlockUnchosen();
        }
        
        /// <summary>
        /// A subclass returning false here makes every TryInvoke helper log and skip its action.
        /// </summary>
        protected virtual bool HasSensorLogic()
        {
            return true;
        }

        /// <summary>
        /// Virtual, so a subclass can supply a different logic object. The TryInvoke helpers use
        /// this method, while the attach, chosen-sensor and HasAttachedSensor methods below read
        /// the serialized field directly.
        /// </summary>
        public virtual S GetConcreteSensorLogic()
        {
            return widgetSensorFunctionality;
        }
        
        /// <summary>
        /// Returns whether the action ran; the action receives the object returned by
        /// GetConcreteSensorLogic.
        /// </summary>
        public bool TryInvokeOnSensorLogic(Action<S> action)
        {
            if (!HasSensorLogic())
            {
                Debug.Log("No sensor logic on current block");
                return false;
            }
            
            var concreteSensorLogic = GetConcreteSensorLogic();
            action(concreteSensorLogic);
            return true;
        }
        
        /// <summary>
        /// When the call is skipped, the result is default(R), which is null for reference types,
        /// so callers must check the flag.
        /// </summary>
        protected (bool, R) TryInvokeOnSensorLogicDefaultResult<R>(Func<S, R> action)
        {
            if (!HasSensorLogic())
            {
                Debug.Log("No sensor logic on current block");
                return (false, default(R));
            }

            var concreteSensorLogic = GetConcreteSensorLogic();
            var result = action(concreteSensorLogic);
            return (true, result);
        }
        
        /// <summary>
        /// Unlike the default variant, a skipped call yields a newly constructed R. Callers such as
        /// GetSessionMeasurementIDs therefore get an empty set rather than null.
        /// </summary>
        protected (bool, R) TryInvokeOnSensorLogicNewResult<R>(Func<S, R> action) where R : new()
        {
            if (!HasSensorLogic())
            {
                Debug.Log("No sensor logic on current block");
                return (false, new R());
            }

            var concreteSensorLogic = GetConcreteSensorLogic();
            var result = action(concreteSensorLogic);
            return (true, result);
        }
        
        /// <summary>
        /// Awaits the action before returning true, and any exception from the action reaches the
        /// awaiting caller.
        /// </summary>
        protected async Task<bool> TryInvokeOnSensorLogicAsync(Func<S, Task> action)
        {
            if (!HasSensorLogic())
            {
                Debug.Log("No sensor logic on current block");
                return false;
            }
            
            var concreteSensorLogic = GetConcreteSensorLogic();
            await action(concreteSensorLogic);
            return true;
        }
        
        /// <summary>
        /// Async counterpart of the default-result helper; when skipped, it returns (false,
        /// default(R)) without awaiting anything.
        /// </summary>
        private async Task<(bool, R)> TryInvokeOnSensorLogicAsync<R>(Func<S, Task<R>> action)
        {
            if (!HasSensorLogic())
            {
                Debug.Log("No sensor logic on current block");
                return (false, default(R));
            }
            
            var concreteSensorLogic = GetConcreteSensorLogic();
            var result = await action(concreteSensorLogic);
            return (true, result);
        }
        
        /// <summary>
        /// Calls the serialized functionality without the HasSensorLogic check and then marks the
        /// block initialized. It is also the single-sensor callback passed to the live sensor list.
        /// </summary>
        public override void TryAttachLiveSensor(SensorDataForWidget sensorData)
        {
            widgetSensorFunctionality.AttachLiveSensor(sensorData);
            SetNotInitializedStateToBlock(false);
        }

        public override void AttachLiveSensorsList(IEnumerable<SensorDataForWidget> sensorDatas)
        {
            widgetSensorFunctionality.AttachLiveSensorsList(sensorDatas);
            SetNotInitializedStateToBlock(false);
        }

        /// <summary>
        /// Drops the channel list returned by GetChosenSensorData and names the two remaining
        /// elements.
        /// </summary>
        public virtual (bool found, ChosenSensorData chosenSensorData) TryGetChosenSensorData()
        {
            var chosen = widgetSensorFunctionality.GetChosenSensorData();
            return (chosen.Item1, chosen.Item2);
        }

        public virtual (bool, ChosenSensorData, List<int>) GetChosenSensorData()
        {
            return widgetSensorFunctionality.GetChosenSensorData();
        }

        public virtual Dictionary<ChosenSensorData, List<int>> GetAllAttachedLiveSensorsWithActiveChannels()
        {
            return widgetSensorFunctionality.GetAllAttachedLiveSensorsWithActiveChannels();
        }

        /// <summary>
        /// Builds a SensorDataForWidget for each sensor in SensorsController.ManagedInstance and
        /// keeps those that HasAttachedSensor accepts. An empty sensor collection gives an empty
        /// list.
        /// </summary>
        public List<SensorDataForWidget> PrepareAttachedSensorsList()
        {
            var attachedSensorsList = new List<SensorDataForWidget>();
            
            foreach (var item in SensorsController.ManagedInstance.Sensors)
            {
                var sensorDataForWidget = new SensorDataForWidget(item.Value);
                if (HasAttachedSensor(sensorDataForWidget))
                {
                    attachedSensorsList.Add(sensorDataForWidget);
                }
            }

            return attachedSensorsList;
        }

        protected virtual bool HasAttachedSensor(SensorDataForWidget data)
        {
            return widgetSensorFunctionality.IsSensorAttached(data);
        }

        public async Task<(HashSet<string>, HashSet<string>)> GetMeasurementFiles()
        {
            var (isSensorLogicInvoked, result) = await TryInvokeOnSensorLogicAsync(s =>
            {
                return s.GetMeasurementFiles();
            });
            // When the logic is skipped, returns two new empty sets instead of the null members of
            // a default tuple.
            return isSensorLogicInvoked ? result : (new HashSet<string>(), new HashSet<string>());
        }

        /// <summary>
        /// The block is marked initialized only after the measurement finishes attaching, and not
        /// at all when sensor logic is absent.
        /// </summary>
        public override async Task AttachLoadedMeasurement(LoadedMeasurementInfoData loadedMeasurementInfoData)
        {
            await TryInvokeOnSensorLogicAsync(async sensorFunc =>
            {
                await sensorFunc.AttachLoadedMeasurement(loadedMeasurementInfoData);
                SetNotInitializedStateToBlock(false);
            });
        }

        /// <summary>
        /// Throws unless a subclass overrides it.
        /// </summary>
        public virtual Task TryAddMeasurementFromProgress(string sessionID, string measurementID)
        {
            throw new NotImplementedException("TryAddMeasurementFromProgress");
        }

        public HashSet<string> GetSessionMeasurementIDs()
        {
            var (_, result) =
                TryInvokeOnSensorLogicNewResult(sensorFunc => sensorFunc.GetSessionMeasurementIDs());
            return result;
        }

        public virtual async Task TryAddMeasurementFromReport(string sessionID, string measurementID)
        {
            await AddMeasurementFromReport(sessionID, measurementID);
        }

        /// <summary>
        /// Metadata is looked up before the sensor logic check, so a missing measurement throws
        /// BlockLoadException even for blocks without sensor logic. Afterwards the block is marked
        /// initialized whether or not the logic ran.
        /// </summary>
        protected async Task AddMeasurementFromReport(string sessionID, string measurementID)
        {
            var metadata = GetMetadata(sessionID, measurementID);
            await TryInvokeOnSensorLogicAsync(sensorFunc =>
            {
                return sensorFunc.AddMeasurementFromReportSpecific(sessionID, measurementID, metadata);
            });
            SetNotInitializedStateToBlock(false);
        }
        
        /// <summary>
        /// Turns the repository's KeyNotFoundException into BlockLoadException, without attaching
        /// the original exception.
        /// </summary>
        private MeasurementMetadata GetMetadata(string sessionID, string measurementID)
        {
            try
            {
                return DataRepository.Instance.GetMetadataForReportedMeasurement(sessionID, measurementID);
            }
            catch (KeyNotFoundException e)
            {
                throw new BlockLoadException("can't find measurement to load onto graph");
            }
        }

        //Locking logic

        private (bool, string) GetLockedSensor()
        {
            return sensorLocker.GetLockedSensorCodeForData();
        }

        /// <summary>
        /// Stores the new lock list and immediately tries to attach every locked sensor that
        /// SensorsController can already find. Returns whether at least one was attached.
        /// </summary>
        private bool SetLockedSensors(List<LockedSensor> sensors)
        {
            sensorLocker.SetLockedSensors(sensors);
            return TryAttachLockedSensorsOnConnection();
        }

        private void UnsetLockedSensors()
        {
            sensorLocker.UnsetLockedSensors();
        }

        /// <summary>
        /// Takes the code of a newly connected sensor. Returns false unless the locker is locked
        /// and contains that code; otherwise it returns whether the sensor was found and attached.
        /// </summary>
        public bool TryAttachLockedSensorOnConnection(string connectedCode)
        {
            if (!sensorLocker.IsLocked() || !sensorLocker.ContainsSensor(connectedCode).Item1)
            {
                return false;
            }

            return AttachLockedSensor(connectedCode);
        }

        private bool TryAttachLockedSensorsOnConnection()
        {
            if (!sensorLocker.IsLocked())
            {
                return false;
            }

            return AttachLockedSensors();
        }

        private bool AttachLockedSensor(string connectedCode)
        {
            LockedSensor lockedSensor = sensorLocker.GetLockedSensorByCode(connectedCode);
            if (TryGetSensorAndAttachIt(lockedSensor))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries every locked sensor instead of stopping at the first success. For example, three
        /// locked codes where only the second sensor is found returns true after attaching that
        /// sensor's channels.
        /// </summary>
        private bool AttachLockedSensors()
        {
            bool anySensorAttached = false;

            foreach (var lockedSensor in sensorLocker.LockedSensors)
            {
                if (TryGetSensorAndAttachIt(lockedSensor))
                {
                    anySensorAttached = true;
                }
            }

            return anySensorAttached;
        }

        /// <summary>
        /// Looks up the code in SensorsController and attaches one SensorDataForWidget per locked
        /// channel, carrying the sensor's packet-mode flag. Returns true once the sensor is found,
        /// even if it has no channels to attach.
        /// </summary>
        private bool TryGetSensorAndAttachIt(LockedSensor lockedSensor)
        {
            if (SensorsController.Instance.TryGetSensorByCode(lockedSensor.Code, out ISensor sensor))
            {
                foreach (var attachedChannel in lockedSensor.Channels)
                {
                    TryAttachLiveSensor(new SensorDataForWidget(sensor.ID, lockedSensor.Code, attachedChannel,
                        sensor.IsInPacketMode()));
                }
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Appends the locked sensor code to the caller's list only when the locker reports one.
        /// </summary>
        public void TryAddLockedSensor(List<string> data)
        {
            var sensor = GetLockedSensor();
            if (sensor.Item1)
            {
                data.Add(sensor.Item2);
            }
        }

        /// <summary>
        /// Parses lock data from the list. On success it sets the locks and marks the block
        /// initialized only if a sensor was attached; when parsing fails it clears any existing
        /// lock.
        /// </summary>
        public void TrySetLockedSensorsData(List<string> data)
        {
            var sensors = SensorLocker.TryGetLockedSensorsCodeFromData(data);
            if (sensors.Item1)
            {
                if (SetLockedSensors(sensors.Item2))
                {
                    SetNotInitializedStateToBlock(false);
                }
            }
            else
            {
                UnsetLockedSensors();
            }
        }

        /// <summary>
        /// A true state means no data is attached: report mode shows the no-measurement panel and
        /// hides the chooser, and other modes open the live sensor list with single and list attach
        /// callbacks. A false state always hides the list and, in report mode, also hides the
        /// panel.
        /// </summary>
        public virtual void SetNotInitializedStateToBlock(bool state)
        {
            if (state)
            {
                if (CanvasCL.Mode.Resolve(ModeCheck.IsReport))
                {
                    noMeasurementFoundPanel.SetActive(true);
                    liveSensorList.TurnOffList();
                }
                else
                {
                    liveSensorList.TurnOnListAndSetCallbackOnChoosing(TryAttachLiveSensor, AttachLiveSensorsList);
                }
            }
            else
            {
                liveSensorList.TurnOffList();
                if (CanvasCL.Mode.Resolve(ModeCheck.IsReport))
                {
                    noMeasurementFoundPanel.SetActive(false);
                }
            }
        }
        
    }
}
