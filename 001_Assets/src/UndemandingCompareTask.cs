/// <summary>
/// Two-phase compare task with five speeches and one border. The first measurement reaction
/// registers the first phase. When GetResourceIndex returns 0, it fails with FirstPhaseFail,
/// speaking speech 1 and then stopping; otherwise it speaks speech 2. The second reaction marks
/// success and speaks speech 3 when the comparison holds, or speech 4 when it does not. The
/// comparison is compareAbsPhasesResult for electricity and magnet sensors and comparePhasesResult
/// otherwise.
/// </summary>
public class UndemandingCompareTask : AbstractTwoMeasurementTask {
    protected readonly int RESOURCE_COUNT = 5;

    protected override int resourceCount {
        get { return RESOURCE_COUNT; }
    }


    public override int BordersCount => 1;
    
    public override void SetUp () {
        base.SetUp();
        measurementReactions.Add((BaseTaskBreaker.ExitType exitType) => {
            int speechIndex = GetResourceIndex();

            registerFirstPhase();

            if (speechIndex == 0) {
                _exitType = BaseTaskBreaker.ExitType.FirstPhaseFail;
                isSuccessfull = false;
                ResumeAndStop(resourceIndex: 1);
            }
            else
                Resume(2);
        });
        measurementReactions.Add((BaseTaskBreaker.ExitType exitType) => {
            isSuccessfull = true;
            _exitType = exitType;
            if (SensorsController.sensorsController.CurrentSensor.Type == SensorType.Electricity ||
                SensorsController.sensorsController.CurrentSensor.Type == SensorType.Magnet)
                Resume(2 + (compareAbsPhasesResult ? 1 : 2));
            else
                Resume(2 + (comparePhasesResult ? 1 : 2));
        });
    }
}
