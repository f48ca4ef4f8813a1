/*
 * Decides when a measurement ends by polling the current sensor's spline, and reports how it ended
 * through an OnMeasurementComplete callback. Initialize waits waitTime; OnWait then arms an
 * optional time limit and starts DetectStart, which hands over to DetectStatic once motion begins.
 * Whichever exit fires first calls ShutDown, which cancels pending Invokes and coroutines so that
 * no second exit follows.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
// ReSharper disable once CheckNamespace

public class BaseTaskBreaker : MonoBehaviour {
    public static BaseTaskBreaker instance;

    /// <summary>
    /// Polling interval in seconds. The polls wait in real time, so Time.timeScale does not slow
    /// them.
    /// </summary>
    readonly float UPDATE_TIME = 0.33f;
    TaskBreakerData _data;
    Task client;

    OnMeasurementComplete measurementReaction;

    public struct SplineData {
        public double total;

        /// <summary>
        /// The test is inclusive: a total of 5 against a delta of 5 counts as changed.
        /// </summary>
        public bool changesGraterThen(double delta) {
            return total >= delta;
        }
    }

    protected virtual float time {
        get { return _data.time; }
    }

    protected virtual double deltaStart {
        get { return _data.deltaStart; }
    }

    protected virtual double deltaStop {
        get { return _data.deltaStop; }
    }

    protected virtual float waitTime {
        get { return _data.waitTime; }
    }

    SplineData _splineData;

    bool isStarted;
    bool isStatic;


    public bool InitialLab {
        get { return client != null; }
    }


    /// <summary>
    /// With a waitTime of zero or less nothing is scheduled, and only SpeedUp can then invoke the
    /// stored callback.
    /// </summary>
    public virtual void Initialize (OnMeasurementComplete _measurementReaction) {
        measurementReaction = _measurementReaction;
      
            if (waitTime > 0) {
                // Invoke finds methods by name, so renaming OnWait or OnTimePassed silently stops
                // the scheduling.
                Invoke("OnWait", waitTime);
            
        }
    }

    protected virtual void OnWait () {


        if (time > 0) {
            Invoke("OnTimePassed", time);
        }
        StartCoroutine(DetectStart());
    }

    public virtual void OnTimePassed () {
        client.SetValue();
        measurementReaction(ExitType.TimePassed);
        ShutDown();
    }

    public virtual void OnMeasurementStatic () {
        client.SetValue();
        measurementReaction(ExitType.MeasurementStatic);
        ShutDown();
    }

    /// <summary>
    /// Nulling the callback lets SpeedUp tell that no measurement is running, and resetting both
    /// flags lets the next run poll again.
    /// </summary>
    protected virtual void ShutDown () {
        StopAllCoroutines();
        CancelInvoke();
        measurementReaction = null;
        isStarted = false;
        isStatic = false;
    }

    public virtual void SetData (TaskBreakerData data) {
        _data = data;
    }

    public virtual void SetData (TaskBreakerData data, Task owner) {
        client = owner;
        SetData(data);
    }

    public virtual void SetData (Task owner) {
        client = owner;
    }

    /// <summary>
    /// During a measurement this ends it as UserSpeedUp; otherwise it forwards the speed-up to the
    /// Task. In both cases the Task's value is recorded first when a Task is attached.
    /// </summary>
    public virtual void SpeedUp () {
        Boy.boy.StopSaying();
        if (client != null) client.SetValue();
        if (measurementReaction != null) {
            measurementReaction (ExitType.UserSpeedUp);
            ShutDown();
        }
        else {
            if (client != null) {
                MissionControl.missionControl.SpeedUpOn();
                client.SpeedUp();
            }
        }

    }

    public virtual void Break () {
        client.Break();
        ShutDown();
    }

    /// <summary>
    /// With deltaStart 10, sums of 3, 8 and 12 end the loop on the third sample, and one more
    /// interval passes before DetectStatic begins.
    /// </summary>
    protected virtual IEnumerator DetectStart () {
        while (isStarted == false) {
            AnalyzeSpline();
            isStarted = _splineData.changesGraterThen(deltaStart);
            yield return new WaitForSecondsRealtime(UPDATE_TIME);
        }
        StartCoroutine(DetectStatic());
    }

    protected virtual IEnumerator DetectStatic () {
        while (isStatic == false) {
            AnalyzeSpline();
            // The reading counts as static once the sum falls below deltaStop, for example 1.5
            // against 2.
            isStatic = _splineData.changesGraterThen(deltaStop) == false;
            yield return new WaitForSecondsRealtime(UPDATE_TIME);
        }
        OnMeasurementStatic();
    }

    public enum ExitType {
        TimePassed,
        MeasurementStatic,
        UserSpeedUp,
        Interrupted,
        Undefined,
        FirstPhaseFail,
        Restart
    }

    public virtual  void AnalyzeSpline() {
        _splineData.total = 0;
        
        // The current sensor must be a NauraSensor; otherwise the as-cast yields null and this
        // line throws NullReferenceException.
        _splineData.total = (SensorsController.sensorsController.CurrentSensor as NauraSensor).SplinePoints.Sum();
        
    }


    void Awake () {
        if (instance == null) {
            instance = this;
        }
        else {
            Destroy(gameObject);
        }
    }

    public static BaseTaskBreaker Create(string breakerType, AbstractMeasureTask owner)
    {
        // Resolves breakerType by name in the owner's assembly and adds that component to a new
        // GameObject. The cast throws InvalidCastException if the type is not a BaseTaskBreaker.
        var instance = (BaseTaskBreaker) new GameObject(breakerType).AddComponent(owner.GetType().Assembly.GetType(breakerType));
        instance.client = owner;
        return instance;
    }

    /// <summary>
    /// Returns false only for Undefined, FirstPhaseFail and Restart.
    /// </summary>
    public static bool CanBeSuccessFull (BaseTaskBreaker.ExitType exitType) {
        return exitType != BaseTaskBreaker.ExitType.Undefined && exitType != BaseTaskBreaker.ExitType.FirstPhaseFail && exitType != BaseTaskBreaker.ExitType.Restart;
    }
}
