using UnityEngine;

/// <summary>
/// Asks the child to connect the sensor, and ends at once if it already is.
/// </summary>
public class CheckModeTask : Task {

    private bool sayLong;

    public override void SetUp () {
        base.SetUp ();
        sayCallbacks.Add (OnStop);
        // The first callback is consumed here, so the index points past OnStop.
        currentActionIndex++;
    }

    public override Task.Type type {
        get { return Task.Type.CheckMode; }
    }

    protected override int resourceCount {
        get { return 1; }
    }

    public override float taskTime { get { return _infos[0].clip.length; } }

    public override float[] taskTimes { get { return new float[] { taskTime }; } }

    public override bool isSuccessfull { get { return true; } protected set { } }

    protected override void OnStart () {
        if (SensorsController.sensorsController.CurrentSensor.IsConnected) {
            OnStop ();
            return;
        }
        currentAction = sayCallbacks[0];
        // Alternates between the short prompt (info 0) and the long one (info 3) on each retry;
        // resourceCount only guarantees info 0, so without a fourth info the short one is said.
        if (sayLong && _infos.Count > 3) {
            Boy.boy.Say (_infos[3], currentAction);
            sayLong = false;
        } else {
            Boy.boy.Say (_infos[0], currentAction);
            sayLong = true;
        }
    }

    public override void StopTask () {
        base.StopTask ();
        ReportTaskStop ();
    }

    protected override void Result () { }
}
