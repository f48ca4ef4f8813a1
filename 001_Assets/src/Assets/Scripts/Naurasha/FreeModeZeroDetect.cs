/*
 * Free-mode task that always succeeds after one reading. A signed value below borders[0] gives
 * response 2; otherwise the value gives 0 when it rose above _lastValue and 1 when it did not.
 */
using UnityEngine;

namespace Assets.Scripts.Naurasha {
    public class FreeModeZeroDetect : AbstractFreeModeTask {
        private const int RESOURCE_COUNT = 3;

        public override void SetUp() {
            base.SetUp();
            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                var resultRes = CurrentValue < borders[0] ? 2 : _lastValue < CurrentValue ? 0 : 1;
                isSuccessfull = true;
                _exitType = exitType;
                ResumeAndStop(resultRes);
            });
        }

        protected override int resourceCount => RESOURCE_COUNT;

        public override int BordersCount => 1;
    }
}
