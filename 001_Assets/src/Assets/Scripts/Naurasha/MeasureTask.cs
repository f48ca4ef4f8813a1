/*
 * Classifies a single measurement by GetResourceIndex against two borders. Only the middle band 1
 * succeeds, and the band plus one selects response 1 to 3.
 */
using UnityEngine;

namespace Assets.Scripts.Naurasha {
    public class MeasureTask : AbstractOneMeasurementTask {
        protected readonly int RESOURCE_COUNT = 4;

        public override void SetUp() {
            base.SetUp();
            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                var resultRes = GetResourceIndex();
                isSuccessfull = (resultRes == 1);
                _exitType = exitType;
                Resume(resultRes + 1);
            });
        }
        protected override int resourceCount => RESOURCE_COUNT;

        public override int BordersCount {
            get { return 2; }
        }
    }
}
