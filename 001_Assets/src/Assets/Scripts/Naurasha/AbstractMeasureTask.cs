/*
 * Base for sensor tasks that run one measurement per breaker. Measure(i) configures breaker i,
 * starts a timer for its time plus wait time and selects reaction i. When the breaker reports,
 * OnMeasureComplete switches to the reaction state and starts the bar animation. That animation's
 * completion invokes the selected reaction with the stored exit type. Subclasses add reactions
 * after base.SetUp in breaker order, because the list is indexed by breaker number.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Naurasha
{
    public abstract class AbstractMeasureTask : Task
    {
        public override bool isSuccessfull { get; protected set; }


        protected float[] _measurementTimes;
        protected float _taskTime;
        protected int _currentBreaker;
        protected OnMeasurementComplete _currentCallBack;
        protected int _currentMeasurmentNum;

        protected List<OnMeasurementComplete> measurementReactions = new List<OnMeasurementComplete>();

        protected abstract int brakerCount { get; }
        
        public override void SetUp()
        {
            // The list is rebuilt before base setup, so reactions from an earlier SetUp do not
            // remain. A breakerIndex with no matching reaction makes Measure throw.
            measurementReactions = new List<OnMeasurementComplete>();
            base.SetUp();
        }
        
        protected virtual void Measure(int breakerIndex)
        {
            ResetSensorMaxValue();

            ChangeState(new MeasurementTaskState());

            _currentBreaker = breakerIndex;
            BaseTaskBreaker.instance.SetData(_taskData.breakers[breakerIndex], this);

            _currentCallBack = measurementReactions[breakerIndex];
            _currentMeasurmentNum = breakerIndex;

            BaseTaskBreaker.instance.Initialize();

            // A breaker with time 5 and waitTime 2 starts a timer of 7.
            TaskTimer.taskTimer.StartTimer(_taskData.breakers[breakerIndex].time
                + _taskData.breakers[breakerIndex].waitTime
                , TaskTimer.Type.Measure);

            FreeModeBarController.instance.OnTaskStart();
        }

        protected virtual void ResetSensorMaxValue()
        {
            SensorsController.TypedInstance.ResetSensorMaxValue(true);
        }

        protected override void SayOrPlay(string speechId, Action callBack)
        {
            SayAndPlay(speechId, callBack);
        }

        protected override void OnBreak()
        {
            state.OnTaskBreak();

            base.OnBreak();
        }

        public override void OnMeasureComplete(BaseTaskBreaker.ExitType exitType)
        {
            ChangeState(new ReactionTaskState());
            _exitType = exitType;

            // The reaction does not run here; OnBarControollerAnimComplit, passed in through
            // GetParams, invokes it when the bar finishes.
            FreeModeBarController.instance.OnTaskStop(GetParams());
        }

        protected virtual FreeModeBarController.Params GetParams()
        {
            switch (SensorsController.TypedInstance.ActualSensorType)
            {
                case SensorType.Temperature:
                case SensorType.Light:
                case SensorType.Magnet:
                case SensorType.Electricity:
                case SensorType.Pulse:
                    return FreeModeBarController.Params.Callbacck(OnBarControollerAnimComplit);
                case SensorType.Sound:
                    return FreeModeBarController.Params.Sound(OnBarControollerAnimComplit, CurrentValue);
                case SensorType.Ph:
                    return FreeModeBarController.Params.Ph(OnBarControollerAnimComplit, false);
                case SensorType.Power:
                    return FreeModeBarController.Params.Power(OnBarControollerAnimComplit, CurrentValue);

                default:
                    // Sensor types not listed stop the flow with an exception instead of returning
                    // bar parameters.
                    throw new Exception("unknown sensor " + SensorsController.TypedInstance.ActualSensorType + " " + _currentCallBack);
            }
        }
        protected virtual void OnBarControollerAnimComplit()
        {
            // For pH the bar controller is cast to BlendPanel so its blend restarts before the
            // reaction runs.
            if (SensorsController.TypedInstance.ActualSensorType == SensorType.Ph)
                ((BlendPanel)FreeModeBarController.instance).RestartBlend();
            _currentCallBack.Invoke(_exitType);
        }

        /// <summary>
        /// Returns the index of the first border, from startAt on, that is strictly above the
        /// value, or borders.Count if none is. With borders [10, 20], 5 gives 0, 10 gives 1 and 25
        /// gives 2.
        /// </summary>
        public virtual int GetResourceIndex(double value, int startAt)
        {
            for (int i = startAt; i < borders.Count; i++)
            {
                if (borders[i] > value)
                    return i;
            }
            return borders.Count;
        }

        public virtual int GetResourceIndex(double value) => GetResourceIndex(value, 0);

        public int GetAbsResourceIndex(double value) => GetResourceIndex(Math.Abs(value), 0);

        public int GetResourceIndex()
        {
            // Magnet and electricity readings are ranked by magnitude, other sensors by signed
            // value.
            if (SensorsController.TypedInstance.ActualSensorType == SensorType.Magnet ||
                SensorsController.TypedInstance.ActualSensorType == SensorType.Electricity)
                return GetResourceIndex(Math.Abs(CurrentValue));
            else
                return GetResourceIndex(CurrentValue);
        }

        public override void SetData(TaskData data)
        {
            base.SetData(data);

            // Per-breaker durations and their sum: breakers (time 5, wait 2) and (time 3, wait 1)
            // give [7, 4] and a task time of 11.
            _measurementTimes = new float[_taskData.breakers.Count];
            _taskTime = 0;
            for (int i = 0; i < _measurementTimes.Length; ++i)
            {
                _measurementTimes[i] = _taskData.breakers[i].time + _taskData.breakers[i].waitTime;
                _taskTime += _measurementTimes[i];
            }
        }

        public virtual bool IsAbsLessThen(double epsilon)
        {
            // Temperature is compared signed, so a negative temperature counts as below a positive
            // epsilon; other sensors compare magnitude.
            if (SensorsController.TypedInstance.ActualSensorType == SensorType.Temperature)
                return CurrentValue < epsilon;
            return Math.Abs(CurrentValue) < epsilon;
        }
    }
}
