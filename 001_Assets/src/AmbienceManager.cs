/*
 * Drives a set of Animators from the current sensor. Each reading from the current sensor on its
 * active hardware port is written to three float parameters on every Animator, and a timer fires a
 * "VariantIdle" trigger on all of them at a fixed interval. When the sensor is not connected at
 * start, or reports a disconnect, the parameters are reset to 0. The handlers are subscribed on
 * the SensorsController singleton in Start and removed in OnDestroy.
 */
using UnityEngine;

public class AmbienceManager : MonoBehaviour
{
    public Animator[] animatedObjects = new Animator[0];
    
    public bool isAbsolute;

    public float variantIdleTime = 10;
    
    public double defaultSensorCurrentValue = 25;

    private float currentTime;
    
    private void Start()
    {
        SensorsController.Instance.OnSensorStateChanged += OnSensorChangedState;
        SensorsController.Instance.OnSensorValueUpdated += OnSensorValueUpdated;
        
        // No readings arrive without a connected sensor, so the parameters start at 0 rather than
        // at the Animator defaults.
        if (!SensorsController.TypedInstance.IsCurrentSensorConnected())
        {
            SetTriggerAnimations(0);
        }
    }

    private void OnDestroy()
    {
        SensorsController.Instance.OnSensorStateChanged -= OnSensorChangedState;
        SensorsController.Instance.OnSensorValueUpdated -= OnSensorValueUpdated;
    }

    private void Update()
    {
        currentTime += Time.deltaTime;
        // Resetting to 0 drops any time past the threshold, so with variantIdleTime 10 the trigger
        // fires about every 10 seconds plus one frame.
        if (currentTime > variantIdleTime)
        {
            currentTime = 0;
            foreach (Animator animator in animatedObjects)
            {
                animator.SetTrigger("VariantIdle");
            }
        }
    }

    private void OnSensorChangedState(ISensor sensor, bool state)
    {
        if (sensor == SensorsController.TypedInstance.CurrentSensor && !state)
        {
            SetTriggerAnimations(0);
        }
    }

    private void OnSensorValueUpdated(SensorOutputData data)
    {
        // Readings from any other sensor or port are ignored, since the sensor is matched by the
        // (ID, port) pair in data.Sensor.
        if (!SensorsController.TypedInstance.IsCurrentSensorConnected() ||
            data.Sensor.Item1 != SensorsController.TypedInstance.CurrentSensor.ID ||
            data.Sensor.Item2 != SensorsController.TypedInstance.CurrentSensor.ActiveHardwarePort)
        {
            return;
        }

        float sensorValue = System.Convert.ToSingle(data.CurrentValue);
        // With isAbsolute set, a reading of -12.5 drives the animators as 12.5.
        if (isAbsolute)
        {
            sensorValue = Mathf.Abs(sensorValue);
        }

        SetTriggerAnimations(sensorValue);
    }

    private void SetTriggerAnimations(float value)
    {
        foreach (Animator animator in animatedObjects)
        {
            animator.SetFloat("SensorCurrentValue", value);
            animator.SetFloat("SensorPulseRate", value);
            animator.SetFloat("SensorPressue", value);
        }
    }
}
