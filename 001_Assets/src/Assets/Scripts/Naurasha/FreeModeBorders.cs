/*
 * Free-mode task that always succeeds and stops after one reading. It chooses one of three
 * responses from where CurrentValue lies against the two borders, as given by GetResourceIndex.
 */
using UnityEngine;

namespace Assets.Scripts.Naurasha {
    public class FreeModeBorders : AbstractFreeModeTask {
        protected readonly int RESOURCE_COUNT = 3;

        public override void SetUp() {
            base.SetUp();
            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                var resultRes = GetResourceIndex(CurrentValue);
                isSuccessfull = true;
                _exitType = exitType;
                ResumeAndStop(resultRes);
            });
        }

        protected override int resourceCount => RESOURCE_COUNT;

        public override int BordersCount {
            get { return 2; }
        }
    }
}
