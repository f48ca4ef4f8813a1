/*
 * Binds one serialized lock button to a SensorLocker. InitLockerButtons stores the locker, routes
 * clicks to TryLockSensors and shows the button. Visibility and interactivity are switched
 * separately through different button methods.
 */
using Assets.Scripts.CL;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class SensorLockerButtons : MonoBehaviour
    {
        [SerializeField] private ButtonWithExtendedGUIUpdate lockSensor;

        public ButtonWithExtendedGUIUpdate LockSensorButton => lockSensor;

        /// <summary>
        /// Assigned only in InitLockerButtons, and the click handlers use it, so initialization
        /// must come before any click.
        /// </summary>
        SensorLocker sensorLocker;

        public void InitLockerButtons(SensorLocker locker)
        {
            sensorLocker = locker;

            lockSensor.RemoveAllAndAddNewListener(OnLockSensorClicked);

            ShowLockerButtons();
        }

        void OnLockSensorClicked()
        {
            sensorLocker.TryLockSensors();
        }

        void OnUnlockSensorClicked()
        {
            sensorLocker.TryUnlockSensors();
        }

        void ShowLockerButtons()
        {
            lockSensor.SetGameObjectState(true);
        }

        public void HideLockerButtons()
        {
            lockSensor.SetGameObjectState(false);
        }

        /// <summary>
        /// Changes whether the button responds, not whether it is shown.
        /// </summary>
        public void ActivateLockerButtons()
        {
            lockSensor.SetStateToButton(true);
        }

        public void DeactivateLockerButtons()
        {
            lockSensor.SetStateToButton(false);
        }

        void ShowUnLockButton()
        {
            lockSensor.gameObject.SetActive(false);
        }

        void ShowLockButton()
        {
            lockSensor.gameObject.SetActive(true);
        }
    }
}
