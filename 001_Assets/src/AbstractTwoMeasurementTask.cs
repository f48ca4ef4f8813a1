/*
 * Base for tasks that take two readings in turn and compare them. SetUp queues three spoken steps:
 * measure with breaker 0, measure with breaker 1, then stop. A subclass's first reaction calls
 * registerFirstPhase to store the first reading, and the comparison helpers later test
 * CurrentValue against it. SetUp and Clear reset it to NaN, so every comparison made before it is
 * registered is false.
 */
using System;
using UnityEngine;

public abstract class AbstractTwoMeasurementTask : AbstractMeasureTask {
    protected double _firstPhaseValue;
    protected readonly int BREAKERS_COUNT = 2;

    protected override int brakerCount {
        get { return BREAKERS_COUNT; }
    }

    public override void SetUp () {
        base.SetUp ();
        sayCallbacks.Add (() => Measure (0));
        sayCallbacks.Add (() => Measure (1));
        sayCallbacks.Add (StopTask);

        _firstPhaseValue = Double.NaN;
        _showAnimOnResume = false;
    }

    protected virtual void registerFirstPhase () {
        _firstPhaseValue = CurrentValue;
        _showAnimOnResume = true;
    }

    protected override void Measure (int breakerIndex) {
        // Only measurements after the first phase call SpeedUpOn.
        if (breakerIndex != 0)
            MissionControl.missionControl.SpeedUpOn ();

        base.Measure (breakerIndex);

        FreeModeBarController.instance.OnPhaseChanged (breakerIndex);
    }

    protected override void OnMeasureComplit (BaseTaskBreaker.ExitType exitType) {
        _exitType = exitType;
        // _currentMeasurmentNum 0 means only the first phase has ended, so the bar gets a phase
        // stop rather than a task stop.
        if (_currentMeasurmentNum == 0) {
            FreeModeBarController.instance.OnFirstPhaseStop (GetParams ());
        } else {
            FreeModeBarController.instance.OnTaskStop (GetParams ());
        }
    }

    /// <summary>
    /// This is a strict test, so equal readings fail in both modes. reversed flips which reading is
    /// expected to be larger.
    /// </summary>
    protected virtual bool comparePhasesResult {
        get { return reversed ? CurrentValue < _firstPhaseValue : _firstPhaseValue < CurrentValue; }
    }

    /// <summary>
    /// Unlike the reversed branch, the normal branch accepts equal magnitudes (&lt;=).
    /// </summary>
    protected virtual bool compareAbsPhasesResult {
        get {
            return reversed ? Math.Abs (CurrentValue) < Math.Abs (_firstPhaseValue) : Math.Abs (_firstPhaseValue) <= Math.Abs (CurrentValue);
        }
    }

    /// <summary>
    /// Example: readings -3.0 and 3.2 with delta 0.5 give |3.2 - 3.0| = 0.2 &lt; 0.5, so they count
    /// as equal whatever their signs.
    /// </summary>
    protected virtual bool ArePhaseResultsAbsEqual (double delta) {
        return Math.Abs (Math.Abs (CurrentValue) - Math.Abs (_firstPhaseValue)) < delta;
    }

    protected override void Clear () {
        base.Clear ();
        _firstPhaseValue = Double.NaN;
        _showAnimOnResume = false;
    }
}
