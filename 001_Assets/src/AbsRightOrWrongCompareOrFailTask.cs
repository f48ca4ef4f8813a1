/// <summary>
/// Two-measurement task: the first reaction ends the task early with FirstPhaseFail when the first
/// reading's absolute value is below borders[0], and otherwise moves on to the second measurement.
/// The second measurement's success comes from compareAbsPhasesResult.
/// </summary>
public class AbsRightOrWrongCompareOrFailTask : AbstractTwoMeasurementTask
{
    public override void SetUp()
    {
        base.SetUp();

        measurementReactions.Add((BaseTaskBreaker.ExitType exitType) =>
        {
            registerFirstPhase();

            if (IsAbsLessThen(borders[0]))
            {
                _exitType = BaseTaskBreaker.ExitType.FirstPhaseFail;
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
            // Resume gets 3 when the comparison holds and 4 when it fails; the early exit uses 1
            // and the continue path uses 2.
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
