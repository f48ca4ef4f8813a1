
/*
 * Two-phase task with one border and an inverted first-phase test. A first reading whose absolute
 * value reaches the border fails at once. Only readings below it go on to compare both phases by
 * magnitude.
 */
namespace Assets.Scripts.Naurasha
{
    public class AbsRightOrWrongFailOrCompareTask : AbstractTwoMeasurementTask
    {
        protected readonly int RESOURCE_COUNT = 5;
        public override void SetUp()
        {
            base.SetUp();
            measurementReactions.Add(exitType =>
            {
                registerFirstPhase();

                if (!IsAbsLessThen(borders[0]))
                {
                    _exitType = BaseTaskBreaker.ExitType.FirstPhaseFail;
                    isSuccessfull = false;
                    ResumeAndStop(1);
                }
                else
                    Resume(2);
            });
            measurementReactions.Add(exitType =>
            {
                isSuccessfull = compareAbsPhasesResult;
                _exitType = exitType;
                // Resource 3 follows a successful comparison and resource 4 a failed one.
                Resume(3 + (compareAbsPhasesResult ? 0 : 1));
            });
        }

        protected override int resourceCount => RESOURCE_COUNT;

        public override int BordersCount => 1;
    }
}
