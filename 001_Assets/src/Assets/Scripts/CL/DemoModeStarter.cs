/*
 * Lets the user start a demo measurement from connected sensors through a popup opened by a bell
 * button. The bell is enabled while any sensor is connected, and while the enter window is open a
 * sensor connected after start opens the popup. Picking sensors runs one of two stored start
 * actions, swapped as the enter window opens and closes: a direct start, or one passed through the
 * canvas check and reset. Starting opens a demo cell field, picks a one- or two-graph maquette via
 * SensorMemorizer and closes the popup.
 */
using CL.UI;
using CL.UI.UIMechanics;
using UnityEngine;
using Assets.Scripts.CL.UI;

namespace Assets.Scripts.CL
{
    public class DemoModeStarter : MonoBehaviour
    {
        [SerializeField] private DemoStarterSensorList sensorsListUpdater;
        [SerializeField] private PopupWindow popupWindow;
        [SerializeField] private ButtonInteractionWatcher bellButtonInteractionWatcher;
        [SerializeField] private ButtonWithExtendedGUIUpdate bellButton;
        [SerializeField] private UnityEngine.UI.Button exitButton;
        /// <summary>
        /// No-op defaults keep these fields non-null until SetStartDemoActions replaces them in
        /// Awake.
        /// </summary>
        private System.Action<SensorDataForWidget> startDemoAction = a => { };
        private System.Action<System.Collections.Generic.List<SensorDataForWidget>> startDemoWithSensorListAction = a => { };

        #region EARLY CALL

        private void Awake()
        {
            bellButtonInteractionWatcher.InitClickAction(UpdateStateOfWindow);
            exitButton.onClick.AddListener(TurnOffWindow);
            // Sets the bell from the connections already present, since the state-change handler
            // only reacts to later changes.
            CheckSensorConnectedAndActivateBell();
            // Starts with the direct start actions; Start likewise subscribes auto-open right
            // away, the same pair the enter window's opened event installs.
            SetStartDemoActions();
        }

        #endregion


        #region LATE CAll

        private void Start()
        {
            SubscribeToEnterWindowActivationEvents();
            SubscribeBellButtonActivation();
            SubscribeAutoOpenWindow();
        }

        #endregion


        #region SUBSCRIPTIONS HANDLERS

        private void SubscribeToEnterWindowActivationEvents()
        {
            EnterWindowTabsManager.Instance.OnEnterWindowOpened += SubscribeAutoOpenWindow;
            EnterWindowTabsManager.Instance.OnEnterWindowClosed += UnsubscribeAutoOpenWindow;

            EnterWindowTabsManager.Instance.OnEnterWindowOpened += SetStartDemoActions;
            // On close the start actions are swapped for the canvas-checking ones and auto-open is
            // dropped, so a new sensor no longer pops the window.
            EnterWindowTabsManager.Instance.OnEnterWindowClosed += SetStartDemoActionsWithCanvasCheck;
        }

        private void UnsubscribeToEnterWindowActivationEvents()
        {
            EnterWindowTabsManager.Instance.OnEnterWindowOpened -= SubscribeAutoOpenWindow;
            EnterWindowTabsManager.Instance.OnEnterWindowClosed -= UnsubscribeAutoOpenWindow;

            EnterWindowTabsManager.Instance.OnEnterWindowOpened -= SetStartDemoActions;
            EnterWindowTabsManager.Instance.OnEnterWindowClosed -= SetStartDemoActionsWithCanvasCheck;
        }

        private void SubscribeAutoOpenWindow()
        {
            SensorsController.Instance.OnSensorStateChanged += TryAutoUpdateWindowState;
        }

        private void UnsubscribeAutoOpenWindow()
        {
            SensorsController.Instance.OnSensorStateChanged -= TryAutoUpdateWindowState;
        }

        private void SubscribeBellButtonActivation()
        {
            SensorsController.Instance.OnSensorStateChanged += TryActivateBellButton;
        }

        private void UnsubscribeBellButtonActivation()
        {
            SensorsController.Instance.OnSensorStateChanged -= TryActivateBellButton;
        }
        #endregion
        
        
        private void SetStartDemoActions()
        {
            startDemoAction = (sensorData) =>
            {
                StartDemonstrationWithAssignedSensor(new System.Collections.Generic.List<SensorDataForWidget>() { sensorData });
            };
            startDemoWithSensorListAction = StartDemonstrationWithAssignedSensor;
        }

        /// <summary>
        /// Method checks if anything is inside canvas field
        /// </summary>
        private void SetStartDemoActionsWithCanvasCheck()
        {
            startDemoAction = (sensorData) =>
            {
                // The demo starts only if CheckAndResetCanvas invokes this callback.
                CanvasCL.Instance.CheckAndResetCanvas(() =>
                {
                    StartDemonstrationWithAssignedSensor(new System.Collections.Generic.List<SensorDataForWidget>() { sensorData });
                });
            };
            startDemoWithSensorListAction = (System.Collections.Generic.List<SensorDataForWidget> sensorData) =>
            {
                CanvasCL.Instance.CheckAndResetCanvas(() =>
                {
                    StartDemonstrationWithAssignedSensor(sensorData);
                });
            };
        }

        private void OnDestroy()
        {
            // Removes every handler added in Start and by the enter window events, so the
            // singletons keep no reference to a destroyed object.
            UnsubscribeToEnterWindowActivationEvents();
            UnsubscribeAutoOpenWindow();
            UnsubscribeBellButtonActivation();
        }

        public void StartDemonstration()
        {
            // Only switches the maquette; no sensor data is stored and the popup stays as it is.
            MaquettesController.Instance.SetMaquette((int)MaquetteNames.Measurement);
        }
        private void StartDemonstrationWithAssignedSensor(System.Collections.Generic.List<SensorDataForWidget> sensorDataForWidget)
        {

            global::CL.UI.Account.AccountController.Instance.CloseAccountPanel();
            CanvasCL.Instance.StartNewCellFieldInDemoMode();
            // Sensor data must be stored before NeedsTwoGraphMaquette is read, because
            // SetSensorDatas computes that flag.
            SensorMemorizer.Instance.SetSensorDatas(sensorDataForWidget);
            if (SensorMemorizer.Instance.NeedsTwoGraphMaquette)
            {
                MaquettesController.Instance.SetMaquette((int)MaquetteNames.MeasurementWithOscilloscope);
            }
            else
            {
                MaquettesController.Instance.SetMaquette((int)MaquetteNames.Measurement);
            }
            // The reset comes after SetMaquette, so the stored sensors are still flagged as set
            // while the maquette is switched.
            SensorMemorizer.Instance.ResetData();

            TurnOffWindow();
        }

        #region SENSOR STATE HANDLERS

        private void TryActivateBellButton(ISensor sensor, bool state)
        {
            // A connection enables the bell at once; a disconnection re-checks, since other
            // sensors may still be connected.
            if (state)
            {
                bellButton.SetStateToButton(true);
                return;
            }
            else
            {
                CheckSensorConnectedAndActivateBell();
            }
        }

        private void TryAutoUpdateWindowState(ISensor sensor, bool state)
        {
            if (state)
            {
                // Only sensors that were not connected at start open the popup automatically.
                if (!SensorsController.Instance.IsSensorConnectedAtStart(sensor.ID))
                {
                    TurnOnWindow();
                }
            }
            else
            {
                // The popup closes only when the last sensor is gone.
                if (!SensorsController.Instance.AnySensorConnected())
                {
                    TurnOffWindow();
                }
            }
        }

        /// <summary>
        /// If any sensor is connected then activate bell button
        /// else deactivate it
        /// </summary>
        private void CheckSensorConnectedAndActivateBell()
        {
            bool isActive = SensorsController.Instance.AnySensorConnected();
            bellButton.SetStateToButton(isActive);
        }

        #endregion

        #region WINDOW

        private void TurnOnWindow()
        {
            popupWindow.TurnOnWindow();
        }

        private void TurnOffWindow()
        {
            popupWindow.TurnOffWindow();
        }

        private void UpdateStateOfWindow()
        {
            // A disabled bell ignores clicks.
            if (bellButton.ButtonState)
            {
                if (popupWindow.UpdateStateOfWindow())
                {
                    // When the popup reports true, the sensor list is filled with no preselected
                    // sensors and the start actions current at this moment.
                    sensorsListUpdater.SetCallbackOnChoosingSensorAndInitList(new System.Collections.Generic.List<SensorDataForWidget>() { }, startDemoAction, startDemoWithSensorListAction);
                }
            }
        }

        #endregion
    }
}
