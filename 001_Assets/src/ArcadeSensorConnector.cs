/*
 * Turns either a live sensor reading or, on "manual" levels, a tap-driven elevation value into a
 * signed control delta for an arcade-style level. StartSensor reads the current level's type from
 * LevelMap or LevelDesignMap, picks the sensor type and a sensitivity, then hands off to the base
 * connector. CurrentDelta divides the reading's offset from StartValue by SensorSensitity, or in
 * manual mode returns currentElevation, which Elevate sets to 1 and PlaneDown lowers back to -1.
 * DoWhenValueMatches polls the reading every 0.33 s until the supplied matcher accepts it.
 */
using System;
using System.Collections;
using UnityEngine;

public class ArcadeSensorConnector : SceneSensorConnector
{
    public static new ArcadeSensorConnector Instance
    {
        get { return instance as ArcadeSensorConnector; }
    }

    public const string TYPE_MANUAL = "manual";

    [Header("Настройки")]
    [Tooltip("Чувствительность датчика. Количество (единиц измерения) за которое достигается максимальная вертикальная скорость")] 
    [Range(0, 1000)]
    public float SensorSensitity = 5;

    [Tooltip("Время в полете - сколько времени занимает переход от полета вверх до падения")] 
    [Range(0,10)][SerializeField]
    private float planeTime = 0.6f;

    /// <summary>
    /// Manual elevation, kept between -1 (resting or falling) and 1 (just tapped) by Elevate and
    /// PlaneDown.
    /// </summary>
    private float currentElevation = -1;

    public bool disableControl = false;

    private void OnDestroy()
    {
        if (SensorsController.sensorsController.SensorSimulated)
        {
            SensorEmulatorController.Instance.ShowHint(true);
        }
    }

    /// <summary>
    /// Scales the delta to a speed and clamps it, e.g. delta 0.5 with max 10 gives 5, delta 3 gives
    /// 10.
    /// </summary>
    public virtual float CurrentSpeed(float max)
    {
        return Mathf.Clamp(CurrentDelta * max, -max, max);
    }

    public IEnumerator DisableControlCraft(float disableTime)
    {
        disableControl = true;

        // Control stays locked until the real-time wait ends and its callback clears the flag.
        yield return new CustomWaitForSecondsRealtime(disableTime, () => { disableControl = false; });
    }

    public virtual void Elevate()
    {
        if (disableControl)
        {
            return;
        }

        // Stops every coroutine on this component, including an earlier PlaneDown, so each tap
        // restarts the descent from 1.
        StopAllCoroutines();
        currentElevation = 1;

        StartCoroutine(PlaneDown());
    }

    public override void CheckSensor()
    {
        // Manual levels do not use the sensor, so they never report it as disconnected.
        if (isManualControl == true)
        {
            isSensorDisconnect = false;
            return;
        }

        base.CheckSensor();
    }

    public override void StartSensor()
    {
        try
        {
            // If neither map has a current level, the exception lands in the catch below and the
            // sensor still starts.
            var levelType = LevelMap.Instance != null ? LevelMap.Instance.CurrentLevel.type : LevelDesignMap.Instance.CurrentLevel.type;

            isManualControl = levelType == TYPE_MANUAL;

            if (isManualControl)
            {
                sensorType = SensorType.Magnet;
            }
            else
            {
                sensorType = NauraSensor.ConvertStringToType(levelType);

                if (SensorsController.sensorsController.SensorSimulated)
                {
                    SensorEmulatorController.Instance.ShowHint(false);
                }
            }

            switch (sensorType)
            {
                // Only Light, Magnet and Electricity override the sensitivity; the other known
                // types keep the current value, and an unknown type throws into the catch.
                case SensorType.Light:
                    SensorSensitity = 200f;
                    break;
                case SensorType.Magnet:
                    SensorSensitity = 30;
                    break;
                case SensorType.Electricity:
                    SensorSensitity = 3;
                    break;
                case SensorType.Sound:
                    break;
                case SensorType.Temperature:
                    break;
                case SensorType.Ph:
                    break;
                case SensorType.Pulse:
                    break;
                case SensorType.Power:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        catch (Exception)
        {
            Debug.LogError("Unable to get data from LevelMap");
            
        }
        // Runs even when the level lookup failed.
        base.StartSensor();
    }

    private IEnumerator PlaneDown()
    {
        // Lowers elevation by 2/planeTime per second, so the full range of 2 takes planeTime
        // seconds (0.6 s by default), then snaps it to exactly -1.
        yield return new CustomWaitForBoolean(() => currentElevation > -1, () => { currentElevation = -1; }, () => { currentElevation -= Time.deltaTime * 2f / planeTime; });
    }

    public virtual float CurrentDelta
    {
        get
        {
            // Example: FloatValue 40, StartValue 10, SensorSensitity 30 gives a delta of 1.
            return !isManualControl ? (FloatValue - StartValue) / SensorSensitity : currentElevation;
        }
    }

    public bool CheckStateSensor
    {
        get 
        {
            // Reading this property also updates isSensorDisconnect as a side effect.
            isSensorDisconnect = !SensorsController.sensorsController.CurrentSensor.IsConnected;

            return SensorsController.sensorsController.CurrentSensor.IsConnected;
        }
    }

    public void DoWhenValueMatches(ValueMatcher matcher, Action callback)
    {
        // Only one matcher is held; a new call replaces the previous matcher and callback.
        _matcher = matcher;
        _onMathced = callback;
        CheckMatch();
    }

    private ValueMatcher _matcher;
    private Action _onMathced;

    private void CheckMatch()
    {
        if (_matcher(FloatValue))
        {
            // For light, sensitivity becomes a third of the matched reading, e.g. a match at 300
            // sets it to 100.
            if (sensorType == SensorType.Light)
                SensorSensitity = FloatValue / 3f;

            _onMathced();
            return;
        }
        // Re-checks by method name 0.33 s later and keeps repeating until the matcher succeeds.
        Invoke("CheckMatch", 0.33f);
    }
}
