/*
 * On Awake, starts the sensors with the base sensor state taken from VersionController, then calls
 * SceneLoadController.Show(false); subclasses may override either step.
 */
using Assets.Scripts.Naurasha;
using UnityEngine;

namespace Assets.Scripts.CL {
    public abstract class BaseSensorConnector : MonoBehaviour {
        protected virtual void Awake() {
            StartSensor();
        }
        
        public virtual void StartSensor() {
            RunSensors();
            SceneLoadController.Instance.Show(false);
        }

        private void RunSensors() {
            SensorsController.ManagedInstance.SetStateAndRunSensors(VersionController.Instance.BaseSensorState);
        }
    }
}
