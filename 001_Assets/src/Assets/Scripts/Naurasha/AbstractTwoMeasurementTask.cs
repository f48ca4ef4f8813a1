/*
 * Two-phase base class. Its say callbacks start breaker 0, then breaker 1, then stop the task. The
 * first phase's reading is kept in _firstPhaseValue for comparison with the second. Completing
 * phase 0 hands off to the bar's first-phase stop, and completing phase 1 to the normal task stop.
 * Phases after the first also switch speed-up on.
 */
using System;

namespace Assets.Scripts.Naurasha
{
    public abstract class AbstractTwoMeasurementTask : AbstractMeasureTask
    {
        protected readonly int BREAKERS_COUNT = 2;

        protected double _firstPhaseValue;

        public override void SetUp()
        {
            base.SetUp();

            sayCallbacks.Add(() => Measure(0));
            sayCallbacks.Add(() => Measure(1));
            sayCallbacks.Add(StopTask);

            // NaN marks that no first-phase reading exists yet. Every comparison against NaN is
            // false, so both compare properties and ArePhaseResultsAbsEqual return false until
            // registerFirstPhase runs.
            _firstPhaseValue = double.NaN;
        }

        protected override int brakerCount => BREAKERS_COUNT;

        protected virtual void registerFirstPhase()
        {
            _firstPhaseValue = CurrentValue;
        }

        protected override void Measure(int breakerIndex)
        {
            if (breakerIndex != 0)
                MissionControl.missionControl.SpeedUpOn();

            base.Measure(breakerIndex);

            FreeModeBarController.instance.OnPhaseChanged(breakerIndex);
        }

        public override void OnMeasureComplete(BaseTaskBreaker.ExitType exitType)
        {
            _exitType = exitType;
            ChangeState(new ReactionTaskState());

            if (_currentMeasurmentNum == 0)
                OnFirstMeasureComplete();
            else
                FreeModeBarController.instance.OnTaskStop(GetParams());
        }

        protected virtual void OnFirstMeasureComplete()
        {
            FreeModeBarController.instance.OnFirstPhaseStop(GetParams());
        }

        protected virtual bool comparePhasesResult
        {
            get
            {
                if (!reversed)
                    return _firstPhaseValue < CurrentValue;
                else
                    return CurrentValue < _firstPhaseValue;
            }
        }

        protected virtual bool compareAbsPhasesResult
        {
            get
            {
                // Ties count as success only when not reversed: a first reading of -3 and a second
                // of 3 give true unreversed but false reversed.
                if (!reversed)
                    return Math.Abs(_firstPhaseValue) <= Math.Abs(CurrentValue);
                else
                    return Math.Abs(CurrentValue) < Math.Abs(_firstPhaseValue);
            }
        }

        protected virtual bool ArePhaseResultsAbsEqual(double delta)
         => Math.Abs(Math.Abs(CurrentValue) - Math.Abs(_firstPhaseValue)) < delta;

        protected override void Clear()
        {
            base.Clear();
            _firstPhaseValue = double.NaN;
        }
    }
}
