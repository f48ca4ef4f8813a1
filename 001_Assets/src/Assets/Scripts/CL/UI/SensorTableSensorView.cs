/*
 * Sensor controls view for a sensor table. It takes the table's SensorTableFunctionality and
 * registers callbacks that switch its run, stop, back, forward and table-to-graph buttons. It then
 * wires the shared sensor buttons and gives the functionality its widgets, input fields and attach
 * callback. The callbacks are registered before the functionality's Init. ResetActions runs on
 * destroy to pair with that registration.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public class SensorTableSensorView : SensorWidgetView<SensorTableComponents, SensorTableBlock, SensorTableFunctionality>
    {
        [SerializeField] BackAndForwardButtonsWatcher backAndForwardButtons;
        [SerializeField] ButtonWithExtendedGUIUpdate runAllButton;
        [SerializeField] ButtonWithExtendedGUIUpdate stopAllButton;
        [SerializeField] ButtonWithExtendedGUIUpdate attachmentSessionButton;
        [SerializeField] ButtonWithExtendedGUIUpdate tableMeasurementsToGraphButton;
        [SerializeField] TMP_InputField columnNumberInputField;
        [SerializeField] TMP_InputField updateTimeField;

        SensorTableFunctionality sensorTableFunctionality;

        public override void Init(SensorTableComponents entity)
        {
            base.Init(entity);
            sensorTableFunctionality = entity.GetConcreteSensorLogic();

            // Each callback takes a bool that turns its control on or off; run and stop pass the
            // buttons' setters directly.
            sensorTableFunctionality.InitSensorTableActions(
                                                            runAllButton.SetStateToButton,
                                                            stopAllButton.SetStateToButton,
                                                            OnBackButtonStateChanged,
                                                            OnForwardButtonStateChanged,
                                                            OnBackAndForwardButtonHolderStateChanged,
                                                            OnTableMeasurementsToGraphButtonStateChanged
                                                            );
            InitSensorParameterButton();
            InitAttachmentButton();
            InitDetachmentButton();
            // The attachment session button opens the window that lists loaded sensors.
            attachmentSessionButton.RemoveAllAndAddNewListener(OpenLoadedSensorListWindow);
            // Locker buttons are wired from the entity's SensorLocker before they are passed on
            // below.
            InitLockerButtons(entity.SensorLocker);

            // The last argument hands over the entity's TryAttachLockedSensorOnConnection as a
            // callback.
            sensorTableFunctionality.Init(
                                          defaultSensorBlockButtons,
                                          sensorLockerButtons,
                                          backAndForwardButtons,
                                          runAllButton,
                                          stopAllButton,
                                          tableMeasurementsToGraphButton,
                                          columnNumberInputField,
                                          updateTimeField,
                                          entity.TryAttachLockedSensorOnConnection
                                          );
        }

        private void OnBackButtonStateChanged(bool state)
        {
            if (state)
                backAndForwardButtons.EnableBackButton();
            else
                backAndForwardButtons.DisableBackButton();
        }

        private void OnForwardButtonStateChanged(bool state)
        {
            if (state)
                backAndForwardButtons.EnableForwardButton();
            else
                backAndForwardButtons.DisableForwardButton();
        }

        /// <summary>
        /// Turns both arrows on or off together, apart from the single-arrow callbacks above.
        /// </summary>
        private void OnBackAndForwardButtonHolderStateChanged(bool state)
        {
            if (state)
            {
                backAndForwardButtons.EnableBackButton();
                backAndForwardButtons.EnableForwardButton();
            }
            else
            {
                backAndForwardButtons.DisableBackButton();
                backAndForwardButtons.DisableForwardButton();
            }
        }

        private void OnTableMeasurementsToGraphButtonStateChanged(bool state)
        {
            tableMeasurementsToGraphButton.SetStateToButton(state);
        }

        private void OnDestroy()
        {
            // Pairs with the InitSensorTableActions call in Init and resets those actions when
            // this view is destroyed.
            sensorTableFunctionality.ResetActions();
        }
    }
}
