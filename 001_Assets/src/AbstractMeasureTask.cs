/*
 * Drives measurements through shared singletons. Measure(i) hands breaker data i to
 * BaseTaskBreaker, remembers reaction i and starts the timer. When the breaker finishes,
 * OnMeasureComplit stores the exit type and asks FreeModeBarController to animate with
 * sensor-specific parameters. The animation's callback then runs the stored reaction, which
 * subclasses use to score the reading and call Resume. SetData must run before taskTime is read,
 * and a reaction must exist at the index of every breaker measured.
 */
using System;
using System.Collections.Generic;


public abstract class AbstractMeasureTask : Task
{
    /// <summary>
    /// Index i holds the reaction for breaker i; subclasses append theirs in breaker order after
    /// base.SetUp().
    /// </summary>
    protected List<OnMeasurementComplete> measurementReactions = new List<OnMeasurementComplete>();

    protected float[] _measurementTimes;
    protected float _taskTime;

    protected int _currentBreaker;
    protected OnMeasurementComplete _currentCallBack;
    protected int _currentMeasurmentNum;

    protected abstract int brakerCount { get; }

    public override void SetUp()
    {
        // The list is replaced rather than appended to, so a repeated SetUp leaves no reactions
        // from an earlier run at the lower indices.
        measurementReactions = new List<OnMeasurementComplete>();
        base.SetUp();
        _showAnimOnResume = true;
    }

    protected virtual void Measure(int breakerIndex)
    {
        _currentBreaker = breakerIndex;
        BaseTaskBreaker.instance.SetData(_taskData.breakers[breakerIndex], this);
        _currentCallBack = measurementReactions[breakerIndex];
        _currentMeasurmentNum = breakerIndex;
        BaseTaskBreaker.instance.Initialize(OnMeasureComplit);
        // Timer length is the breaker's measuring time plus its wait time, the same sum SetData
        // stores per breaker.
        TaskTimer.taskTimer.StartTimer(_taskData.breakers[breakerIndex].time + _taskData.breakers[breakerIndex].waitTime, TaskTimer.Type.Measure);
        FreeModeBarController.instance.OnTaskStart();
    }

    public override void SpeedUp()
    {
        base.SpeedUp();
        FreeModeBarController.instance.OnTaskSpeedUp();
    }

    protected override void OnBreak()
    {
        FreeModeBarController.instance.OnTaskBreak();
        base.OnBreak();
    }
    protected virtual void OnMeasureComplit(BaseTaskBreaker.ExitType exitType)
    {
        _exitType = exitType;
        FreeModeBarController.instance.OnTaskStop(GetParams());
    }

    protected virtual FreeModeBarController.Params GetParams()
    {
        switch (SensorsController.sensorsController.CurrentSensor.Type)
        {
            case SensorType.Temperature:
            case SensorType.Light:
            case SensorType.Magnet:
            case SensorType.Electricity:
            case SensorType.Pulse:
                return FreeModeBarController.Params.Callbacck(OnBarControollerAnimComplit);
            case SensorType.Sound:
                return FreeModeBarController.Params.Sound(OnBarControollerAnimComplit, CurrentValue, _secondValue);
            case SensorType.Ph:
                return FreeModeBarController.Params.Ph(OnBarControollerAnimComplit);
            case SensorType.Power:
                return FreeModeBarController.Params.Power(OnBarControollerAnimComplit, CurrentValue);
            default:
                // A sensor type not listed above has no bar parameters and aborts with an
                // exception.
                throw new Exception("unknown sensor " + SensorsController.sensorsController.CurrentSensor.Type + " " + _currentCallBack);
        }
    }

    protected virtual void OnBarControollerAnimComplit()
    {
        if (SensorsController.sensorsController.CurrentSensor.Type == SensorType.Ph)
        {
            ((BlendPanel)FreeModeBarController.instance).RestartBlend();
        }

        // Runs the reaction chosen in Measure with the exit type saved in OnMeasureComplit.
        _currentCallBack(_exitType);
    }

    public virtual int GetResourceIndex(double value, int startAt)
    {
        // Returns the first index from startAt whose border is strictly greater than value; with
        // borders [10, 20], 5 gives 0, 10 gives 1 and 25 gives borders.Count, which is 2.
        for (int i = startAt; i < borders.Count; i++)
        {
            if (borders[i] > value)
            {
                return i;
            }
        }

        return borders.Count;
    }

    public virtual int GetResourceIndex(double value)
    {
        return GetResourceIndex(value, 0);
    }

    public int GetAbsResourceIndex(double value)
    {
        return GetResourceIndex(Math.Abs(value), 0);
    }
    public int GetResourceIndex()
    {
        // Magnet and electricity readings are banded by magnitude, other sensors by signed value.
        if (SensorsController.sensorsController.CurrentSensor.Type == SensorType.Magnet || SensorsController.sensorsController.CurrentSensor.Type == SensorType.Electricity)
        {
            return GetResourceIndex(Math.Abs(CurrentValue));
        }
        return GetResourceIndex(CurrentValue);
    }
    public override bool isSuccessfull
    {
        get;
        protected set;
    }

    public virtual int GetSoundResourceIndex()
    {
        // Unlike GetResourceIndex, a value equal to a border falls into the lower band here; at
        // least three borders are needed.
        int forvalue = _value <= borders[0] ? 0 : 1;
        int forsecondvalue;
        if (_secondValue <= borders[1])
        {
            forsecondvalue = 0;
        }
        else if (_secondValue <= borders[2])
        {
            forsecondvalue = 1;
        }
        else
        {
            forsecondvalue = 2;
        }
        // Combines a two-way and a three-way split into 0..5; for example, _value above borders[0]
        // and _secondValue between borders[1] and borders[2] gives 1*3+1 = 4.
        return forvalue * 3 + forsecondvalue;
    }

    public override void SetData(TaskData data)
    {
        base.SetData(data);
        _measurementTimes = new float[_taskData.breakers.Count];

        _taskTime = 0;
        // Example: breakers with time 10 and wait 2, then time 5 and wait 1, give [12, 6] and a
        // total of 18.
        for (int i = 0; i < _measurementTimes.Length; i++)
        {
            _measurementTimes[i] = _taskData.breakers[i].time + _taskData.breakers[i].waitTime;
            _taskTime += _measurementTimes[i];
        }
    }

    public override float taskTime
    {
        get
        {
            // Reports the breaker last started by Measure, which is breaker 0 before any
            // measurement.
            return _measurementTimes[_currentBreaker];
        }
    }

    public override float[] taskTimes
    {
        get
        {
            return _measurementTimes;
        }
    }

    public virtual bool IsAbsLessThen(double epsilon)
    {
        if (SensorsController.sensorsController.CurrentSensor.Type == SensorType.Temperature)
        {
            return CurrentValue < epsilon;
        }

        return Math.Abs(CurrentValue) < epsilon;
    }
}
