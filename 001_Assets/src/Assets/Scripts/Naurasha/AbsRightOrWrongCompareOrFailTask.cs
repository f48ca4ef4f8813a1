
/*
 * Two-phase task with one border. If the first reading's absolute value is under the border, the
 * task fails at once. Otherwise the second phase compares the absolute readings of the two phases.
 */
namespace Assets.Scripts.Naurasha
{
    public class AbsRightOrWrongCompareOrFailTask : AbstractTwoMeasurementTask
    {
        protected readonly int RESOURCE_COUNT = 5;
        public override void SetUp()
        {
            base.SetUp();
            measurementReactions.Add(exitType =>
            {
                registerFirstPhase();

                if (IsAbsLessThen(borders[0]))
                {
                    // A first-phase failure resumes resource 1 and stops. A pass resumes 2, and
                    // the comparison later picks 3 on success or 4 otherwise.
                    _exitType = BaseTaskBreaker.ExitType.FirstPhaseFail;
                    ResumeAndStop(1);
                }
                else
                    Resume(2);
            });
            measurementReactions.Add(exitType =>
            {
                isSuccessfull = compareAbsPhasesResult;
                _exitType = exitType;
                Resume(3 + (compareAbsPhasesResult ? 0 : 1));
            });
        }

        protected override int resourceCount => RESOURCE_COUNT;

        public override int BordersCount => 1;
    }
}
