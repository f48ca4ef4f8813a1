/*
 * Free-mode task that compares each reading with the previous one. A reading whose magnitude is
 * below borders[0] gives response 4 and overrides every other case.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Naurasha {
    public class FreeModePolarity : AbstractFreeModeTask {
        private const int RESOURCE_COUNT = 5;

        protected override void OnStart() {
            eventDatails.AddValue(_lastValue);
            StartMeasure();
            TransitionSetup();
        }

        public override void SetUp() {
            base.SetUp();
            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                int resultRes;
                // A negative product means strictly opposite signs; a zero on either side counts
                // as same sign. Example: last -2 and current 3 give -6, so response 0; last 2 and
                // current 1 give 3 because the magnitude shrank.
                if (_lastValue * CurrentValue < 0d) {
                    //sign not equal -1 0, 0 1 
                    resultRes = _lastValue < 0d ? 0 : 1;
                } else {
                    resultRes = 2 + (Math.Abs(_lastValue) > Math.Abs(CurrentValue) ? 1 : 0);
                }
                if (Math.Abs(CurrentValue) < borders[0]) { resultRes = 4; }
                // Stored so that the next reading is compared with this one.
                _lastValue = CurrentValue;
                isSuccessfull = true;
                _exitType = exitType;
                ResumeAndStop(resultRes);
            });
        }

        protected override int resourceCount => RESOURCE_COUNT;

        public override int BordersCount => 1;
    }
}
