/*
 * Speech-only task that says its one speech and then resumes. It always reports success, and its
 * time is that clip's length.
 */
using UnityEngine;

public class InfoTask : Task {
    public override void SetUp () {
        base.SetUp ();

        sayCallbacks.Add (Resume);
        currentActionIndex++;
    }

    protected override int resourceCount {
        get { return 1; }
    }

    public override float taskTime { get { return _infos[0].clip.length; } }

    public override float[] taskTimes { get { return new float[] { taskTime }; } }

    public override bool isSuccessfull { get { return true; } protected set { } }
}
