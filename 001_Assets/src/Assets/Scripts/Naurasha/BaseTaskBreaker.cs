/*
 * A singleton component that decides when a task's measurement phase ends. Initialize waits
 * waitTime, may start a timeout of length time, and polls every 0.33 s of real time for the sum of
 * the current sensor's spline points. Once the sum reaches deltaStart the phase counts as started,
 * and once it falls below deltaStop it counts as static and the owning task is told. Timeout,
 * static, speed-up and Break all end in ShutDown, which stops every coroutine and clears both
 * flags. SetData must supply data and an owner task before Initialize, because the timings are
 * read from _data.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Naurasha {
public class BaseTaskBreaker : MonoBehaviour
{
    public static BaseTaskBreaker instance;

    private TaskBreakerData _data;
    private Task currentTask;

    private SplineData _splineData;

    /// <summary>
    /// These timings are read from _data each time they are used, so a later SetData applies to the
    /// next phase.
    /// </summary>
    private float time => _data.time;
    private double deltaStart => _data.deltaStart;
    private double deltaStop => _data.deltaStop;
    private float waitTime => _data.waitTime;

    private readonly float UPDATE_TIME = 0.33f;
    private bool isStarted;
    private bool isStatic;

    public enum ExitType {
        TimePassed,
        MeasurementStatic,
        UserSpeedUp,
        Interrupted,
        Undefined,
        FirstPhaseFail,
        Restart
    }

    /// <summary>
    /// Holds the spline sum computed by the most recent AnalyzeSpline call.
    /// </summary>
    public struct SplineData {
        public double total;

        /// <summary>
        /// The comparison is inclusive, so with total 5 and delta 5 this returns true.
        /// </summary>
        public bool changesGraterThen(double delta) {
            return total >= delta;
        }
    }

    public void Initialize()
    {
        // With waitTime zero or negative, nothing starts: there is no timeout and no detection.
        if (waitTime > 0)
        {
            StartCoroutine(OnWait(waitTime));
        }
    }

    private IEnumerator OnWait(float waitTime)
    {
        yield return new CustomWaitForSeconds(waitTime);

        // A time of zero or less skips the timeout, so only detection of static movement can end
        // the phase.
        if (time > 0)
        {
            StartCoroutine(OnTimePassed(time));
        }
        StartCoroutine(DetectStart());
    }

    public IEnumerator OnTimePassed(float time)
    {
        yield return new CustomWaitForSeconds(time);
        // SetValue runs before OnMeasureComplete so that the task records the sensor value at the
        // moment the phase ends.
        currentTask.SetValue();
        currentTask.OnMeasureComplete(ExitType.TimePassed);
        ShutDown();
    }

    public void OnMeasurementStatic() {
        currentTask.SetValue();
        currentTask.OnMeasureComplete(ExitType.MeasurementStatic);
        ShutDown();
    }

    private void ShutDown() {
        // Stopping every coroutine cancels the timeout or the detection loop that did not fire, so
        // only one exit is reported.
        StopAllCoroutines();

        isStarted = false;
        isStatic = false;
    }

    public void SetData(TaskBreakerData data)
    {
        _data = data;
    }

    public void SetData(TaskBreakerData data, Task owner)
    {
        currentTask = owner;
        SetData(data);
    }

    public void SetData(Task owner) {
        currentTask = owner;
    }

    public void ShutDownBySpeedUp() {
        currentTask.OnMeasureComplete(ExitType.UserSpeedUp);
        ShutDown();
    }

    public void Break() {
        currentTask.Break();
        ShutDown();
    }

    private IEnumerator DetectStart() {
        // For example, with deltaStart 10, sums of 4 and then 12 on two polls set isStarted on the
        // second poll, and detection of the static state begins about 0.33 s later.
        while (!isStarted) {
            AnalyzeSpline();
            isStarted = _splineData
                .changesGraterThen(deltaStart);

            yield return new CustomWaitForSecondsRealtime(UPDATE_TIME);
        }

        StartCoroutine(DetectStatic());
    }

    private IEnumerator DetectStatic() {
        while (!isStatic) {
            AnalyzeSpline();
            // The phase is static once the sum is strictly below deltaStop; a sum equal to
            // deltaStop keeps the loop running.
            isStatic = !_splineData
                .changesGraterThen(deltaStop);

            yield return new CustomWaitForSecondsRealtime(UPDATE_TIME);
        }

        OnMeasurementStatic();
    }

    public void AnalyzeSpline()
    {
        _splineData.total = 0;
        // The current sensor is expected to be a NauraSensor, and total is the plain sum of its
        // SplinePoints.
        _splineData.total = (SensorsController.TypedInstance.CurrentSensor as NauraSensor).SplinePoints.Sum();
    }

    private void Awake() {
        // The first instance to wake becomes the static instance, and any later one destroys its
        // own GameObject.
        if (instance == null) {
            instance = this;
        }
        else {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// breakerType must be a full type name found in the assembly that holds the owner's type, and
    /// it must derive from BaseTaskBreaker for the cast to succeed.
    /// </summary>
    public static BaseTaskBreaker Create(string breakerType, AbstractMeasureTask owner) {
        BaseTaskBreaker newInstance =
            (BaseTaskBreaker) new GameObject(breakerType).AddComponent(owner.GetType().Assembly.GetType(breakerType));
        newInstance.currentTask = owner;
        return newInstance;
    }

    /// <summary>
    /// Returns true only for TimePassed, MeasurementStatic, UserSpeedUp and Interrupted.
    /// </summary>
    public static bool CanBeSuccessFull(ExitType exitType) {
        return exitType != ExitType.Undefined && exitType != ExitType.FirstPhaseFail && exitType != ExitType.Restart;
    }
}
}
