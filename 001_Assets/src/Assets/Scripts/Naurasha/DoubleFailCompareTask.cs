
/*
 * Two-measurement comparison in which a near-zero reading, |value| < borders[0], cuts the run
 * short. In the first phase it stops with response 1; in the second it fails with response 3.
 * Otherwise the second phase answers 5 when compareAbsPhasesResult holds and 4 when it does not.
 */
namespace Assets.Scripts.Naurasha {
    public class DoubleFailCompareTask : AbstractTwoMeasurementTask {
        protected readonly int RESOURCE_COUNT = 6;

        public override void SetUp() {
            base.SetUp();
            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                registerFirstPhase();
                if (IsAbsLessThen(borders[0])) {//unsigned < Zero
                    ResumeAndStop(1);
                } else {
                    Resume(2);
                }
            });

            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                if (IsAbsLessThen(borders[0])) {//unsigned < Zero
                    isSuccessfull = false;
                    Resume(3);
                } else {
                    // When reversed, any non-zero second reading counts as success, whatever the
                    // comparison gives.
                    isSuccessfull = reversed || compareAbsPhasesResult;//второе условие в случае поворота действия => выполняется строго второе измерение
                    _exitType = exitType;
                    Resume(3 + (compareAbsPhasesResult ? 2 : 1));
                }
            });

        }

        protected override int resourceCount => RESOURCE_COUNT;

        public override int BordersCount => 1;
    }
}
