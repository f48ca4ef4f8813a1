/// <summary>
/// One-measurement task with six speeches and one border. Success is IsAbsLessThen(borders[0]) when
/// reversed and its negation otherwise. When that check is false, a random speech from index 2 to 5
/// follows (Random.Range excludes 6); otherwise the speeches continue in order.
/// </summary>
public class UndemandingMeasureTask : AbstractOneMeasurementTask {
    protected readonly int RESOURCE_COUNT = 6;

    protected override int resourceCount {
        get { return RESOURCE_COUNT; }
    }

    public override int BordersCount => 1;

    public override void SetUp () {
        base.SetUp();
        measurementReactions.Add((BaseTaskBreaker.ExitType exitType) => {
            isSuccessfull = reversed ? IsAbsLessThen(borders[0]) : !IsAbsLessThen(borders[0]);
            _exitType = exitType;
            if (!IsAbsLessThen(borders[0]))
                Resume(UnityEngine.Random.Range(2, 6));
            else
                Resume();
        });
    }
}
