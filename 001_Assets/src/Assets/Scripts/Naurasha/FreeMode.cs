/*
 * Free-mode task that always succeeds and stops after one reading. It chooses response 0 if the
 * reading fell below _lastValue and 1 if it rose or stayed equal.
 */
using UnityEngine;

namespace Assets.Scripts.Naurasha {
    public class FreeMode : AbstractFreeModeTask {
        protected readonly int RESOURCE_COUNT = 2;

        public override void SetUp() {
            base.SetUp();
            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                var resultRes = _lastValue > CurrentValue ? 0 : 1;
                isSuccessfull = true;
                _exitType = exitType;
                ResumeAndStop(resultRes);
            });
        }

        protected override int resourceCount => RESOURCE_COUNT;
    }
}
