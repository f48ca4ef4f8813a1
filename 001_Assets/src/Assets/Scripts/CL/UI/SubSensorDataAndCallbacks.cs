/*
 * Bundles a sub-sensor's data with whether its button is interactable and the action to run on
 * click.
 */
using System;
namespace Assets.Scripts.CL.UI
{
    public class SubSensorDataAndCallbacks
    {
        public SubSensorData SubSensorData;

        public bool IsInteractable;
        /// <summary>
        /// The no-op default is replaced by whatever the constructor receives.
        /// </summary>
        public Action<SensorDataForWidget> OnClickChosenSubSensor = (a) => {  };

        public SubSensorDataAndCallbacks(SubSensorData subSensorData, 
            Action<SensorDataForWidget> onClickChosenSubSensor, 
            bool isInteractable)
        {
            SubSensorData = subSensorData;
            OnClickChosenSubSensor = onClickChosenSubSensor;
            IsInteractable = isInteractable;
        }
    }
}
