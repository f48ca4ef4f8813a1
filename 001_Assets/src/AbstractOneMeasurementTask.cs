/*
 * Base for single-breaker tasks: the first speech callback starts measurement 0 and the second
 * stops the task.
 */
using System;
using Random = UnityEngine.Random;


public abstract class AbstractOneMeasurementTask : AbstractMeasureTask
{
    protected readonly int BREAKERS_COUNT = 1;
    protected override int brakerCount { get { return BREAKERS_COUNT; } }

    public override void SetUp()
    {
        base.SetUp();

        sayCallbacks.Add(() =>
        {
            Measure(0);
        });

        sayCallbacks.Add(StopTask);
    }

}
