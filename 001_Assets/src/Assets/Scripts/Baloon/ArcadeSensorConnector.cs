using System;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Baloon
{
    /// <summary>
    /// Maps the level's sensor type to a calibration and sensitivity strategy and turns sensor
    /// readings into balloon elevation force.
    /// </summary>
    public class ArcadeSensorConnector : SceneSensorConnector
    {
        public const string TYPE_MANUAL = "manual";

        interface IArcadeSensor
        {
            void SetSensitivity();
            void Calibrate();
        }

        class ArcadeSensorDefault : IArcadeSensor
        {
            public void Calibrate()
            {
                // Default calibration takes the current reading as zero point, so the force starts
                // at 0.
                Instance.StartValue = Instance.CurrentValue;
            }

            public void SetSensitivity() { }
        }

        class ArcadeSensorLight : IArcadeSensor
        {
            public void Calibrate()
            {
                // Raises the zero point to half the current reading if it is lower; e.g. reading
                // 400, start 100 gives start 200. It never lowers it.
                if (Instance.StartValue < Instance.CurrentValue*0.5f)
                    Instance.StartValue = Instance.CurrentValue * 0.5f;
            }

            public void SetSensitivity()
            {
                Instance.SensorSensitity = 200;
            }
        }

        class ArcadeSensorMagnet : IArcadeSensor
        {
            public void Calibrate()
            {
                // Magnet and electricity readings use 0 as the zero point regardless of the
                // current value.
                Instance.StartValue = 0;
            }

            public void SetSensitivity()
            {
                Instance.SensorSensitity = 30;
            }
        }

        class ArcadeSensorElectricity : IArcadeSensor
        {
            public void Calibrate()
            {
                Instance.StartValue = 0;
            }

            public void SetSensitivity()
            {
                Instance.SensorSensitity = 3;
            }
        }

        private IArcadeSensor sensorBehaviour;


        /// <summary>
        /// Force = (value - start) / sensitivity; e.g. light at 200 units over start reaches force
        /// 1, the top vertical speed.
        /// </summary>
        [Header("Настройки")]
        [Tooltip("Чувствительность датчика. Количество (единиц измерения) за которое достигается максимальная вертикальная скорость")]
        [Range(0, 1000)]
        public float SensorSensitity = 5;
        [Tooltip("Время в полете - сколько времени занимает переход от полета вверх до падения")]
        [SerializeField] [Range(0, 10)] private float planeTime = 0.6f;

        public float StartValue{ get; protected set; }

        /// <summary>
        /// Manual elevation force in [-1, 1]; -1 means falling at full speed.
        /// </summary>
        private float currentElevation = -1;
        public bool disableControl;

        public static new ArcadeSensorConnector Instance
        {
            get { return instance as ArcadeSensorConnector; }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (SensorsController.TypedInstance.SensorSimulated)
            {
                SensorEmulatorController.Instance.ShowHint(true);
            }
        }

        /// <summary>
        /// Текущая скорость, исходя из настроек контроллера и шара
        /// </summary>
        /// <param name="max">Максимальная скорость (перемещение за секунду)</param>
        public virtual float CurrentSpeed(float max)
        {
            // Force is clamped so speed stays within [-max, max] even when the reading far exceeds
            // the sensitivity.
            return Mathf.Clamp(CurrentElevationForce * max, -max, max);
        }

        public IEnumerator DisableControlCraft(float disableTime)
        {
            disableControl = true;
            // Control is locked for the given real time, so pausing with time scale 0 does not
            // extend it.
            yield return new CustomWaitForSecondsRealtime(disableTime, () => { disableControl = false; });
        }

        public virtual void Elevate()
        {
            if (disableControl)
                return;                                                                                   

            // Stops any running descent so each elevate restarts the glide from 1.
            StopAllCoroutines();
            currentElevation = 1f;
            StartCoroutine(PlaneDown());
        }

        protected override void OnSensorChangedState(ISensor sensor, bool state)
        {
            base.OnSensorChangedState(sensor, state);

            var sensorType = sensor.Type;

            // Manual mode and other sensor types are ignored; only the selected sensor drives the
            // state's connect or disconnect.
            if (IsManualControl || sensorType != SensorsController.TypedInstance.ActualSensorType) 
                return; // отслеживаем только текущий выбранный сенсор (для маунта - любой)

            if (state)
                AirBaloonController.instance.currentState.OnSensorConnect();
            else
                AirBaloonController.instance.currentState.OnSensorDisconnect();
        }

        public override void StartSensor()
        {
            try
            {
                // Level type comes from LevelMap when present, otherwise from LevelDesignMap.
                var levelSensorType = LevelMap.Instance != null ? LevelMap.Instance.CurrentLevel.type : LevelDesignMap.Instance.CurrentLevel.type;

                IsManualControl = levelSensorType == TYPE_MANUAL;
                if (IsManualControl)
                {
                    // Manual levels use the magnet type internally, so they get magnet sensitivity
                    // and calibration.
                    SensorType = SensorType.Magnet;
                }
                else
                {
                    SensorType = NauraSensor.ConvertStringToType(levelSensorType);
                    if (SensorsController.TypedInstance.SensorSimulated)
                    {
                        SensorEmulatorController.Instance.ShowHint(false);
                    }
                }

                // An unknown type throws after the default behaviour is assigned, so the catch
                // below still leaves a usable strategy.
                SetSensorBehaviour(sensorType);
            }
            catch (Exception)
            {
                Debug.LogError("Unable to get data from LevelMap");
                sensorBehaviour = new ArcadeSensorDefault();
            }

            // Sensitivity is set before the base start so readings from the first sample use it.
            sensorBehaviour.SetSensitivity();

            base.StartSensor();
        }

        public void Calibrate()
        {
            sensorBehaviour.Calibrate();
        }

        IEnumerator PlaneDown()
        {
            // Drops elevation by 2 per planeTime seconds; with planeTime 0.6, going from 1 to -1
            // takes 0.6 s, then it is pinned at -1.
            yield return new CustomWaitForBoolean(() => currentElevation > -1, () => currentElevation = -1, () => currentElevation -= Time.deltaTime*2 / planeTime);
        }

        public virtual float CurrentElevationForce
        {
            get
            {
                if (IsManualControl)
                {
                    return currentElevation;
                }

                return (CurrentValue - StartValue) / SensorSensitity;
            }
        }

        private void SetSensorBehaviour(SensorType sensorType)
        {
            switch (sensorType)
            {
                case SensorType.Light:
                    sensorBehaviour = new ArcadeSensorLight();
                    break;
                case SensorType.Magnet:
                    sensorBehaviour = new ArcadeSensorMagnet();
                    break;
                case SensorType.Electricity:
                    sensorBehaviour = new ArcadeSensorElectricity();
                    break;
                case SensorType.Temperature:
                case SensorType.Sound:
                case SensorType.Ph:
                case SensorType.Pulse:
                case SensorType.Power:
                    sensorBehaviour = new ArcadeSensorDefault();
                    break;
                default:
                    sensorBehaviour = new ArcadeSensorDefault();
                    throw new ArgumentOutOfRangeException();
            }

        }
    }
}
