
/*
 * Records the first measurement unconditionally. The task then succeeds only when both phases have
 * equal magnitude within borders[0], answering with response 2 on success and 3 otherwise.
 */
namespace Assets.Scripts.Naurasha {
    public class EqualOrWrongCompareTask : AbstractTwoMeasurementTask {
        protected readonly int RESOURCE_COUNT = 4;

        public override void SetUp() {
            base.SetUp();
            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                registerFirstPhase();
                Resume();
            });

            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                isSuccessfull = ArePhaseResultsAbsEqual(borders[0]);
                _exitType = exitType;
                Resume(2 + (isSuccessfull ? 0 : 1));
            });
        }

        protected override int resourceCount => RESOURCE_COUNT;

        public override int BordersCount => 1;
    }
}
