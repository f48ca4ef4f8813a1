/// <summary>
/// Mirror of the compare-or-fail variant: here the first reading fails the task, marking it
/// unsuccessful and stopping, when its absolute value is not below borders[0]. It moves on to the
/// second measurement only when that value is below.
/// </summary>
public class AbsRightOrWrongFailOrCompareTask : AbstractTwoMeasurementTask
{
    public override void SetUp()
    {
        base.SetUp();

        measurementReactions.Add((BaseTaskBreaker.ExitType exitType) =>
        {
            registerFirstPhase();

            // For temperature sensors IsAbsLessThen compares the signed value, so any negative
            // temperature counts as below the border.
            if (!IsAbsLessThen(borders[0]))
            {
                _exitType = BaseTaskBreaker.ExitType.FirstPhaseFail;
                isSuccessfull = false;
                ResumeAndStop(1);
            }
            else
            {
                Resume(2);
            }
        });
        
        measurementReactions.Add((BaseTaskBreaker.ExitType exitType) =>
        {
            isSuccessfull = compareAbsPhasesResult;

            _exitType = exitType;
            Resume(3 + (compareAbsPhasesResult ? 0 : 1));
        });
    }

    protected readonly int RESOURCE_COUNT = 5;

    protected override int resourceCount
    {
        get
        {
            return RESOURCE_COUNT;
        }
    }

    public override int BordersCount
    {
        get
        {
            return 1;
        }
    }
}
