
/*
 * Splits a single measurement by one border into bands 0 and 1. Band 1 succeeds, or band 0 when
 * reversed, and the band plus one selects response 1 or 2.
 */
namespace Assets.Scripts.Naurasha {
    public class RightOrWrongTask : AbstractOneMeasurementTask {
        protected readonly int RESOURCE_COUNT = 3;

        public override void SetUp() {
            base.SetUp();
            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                var resultRes = GetResourceIndex();
                isSuccessfull = reversed ? resultRes == 0 : resultRes == 1;
                _exitType = exitType;
                Resume(resultRes + 1);
            });
        }
        protected override int resourceCount => RESOURCE_COUNT;

        public override int BordersCount => 1;
    }
}
