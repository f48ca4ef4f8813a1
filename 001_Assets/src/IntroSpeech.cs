/*
 * Task that says two speeches and resumes after each. It always reports success, and on stop it
 * also ends introduction mode through TaskManager. taskTime sums both clip lengths and is the
 * single entry in taskTimes.
 */
using UnityEngine;

public class IntroSpeech : Task {

    public override void SetUp () {
        base.SetUp ();

        sayCallbacks.Add (Resume);
        sayCallbacks.Add (Resume);
    }

    protected override int resourceCount {
        get { return 2; }
    }

    public override float taskTime { get { return _infos[0].clip.length + _infos[1].clip.length; } }

    public override float[] taskTimes { get { return new float[] { taskTime }; } }

    public override bool isSuccessfull { get { return true; } protected set { } }

    public override void StopTask () {
        base.StopTask ();
        TaskManager.taskManager.StopIntroductionMode ();
    }
}
