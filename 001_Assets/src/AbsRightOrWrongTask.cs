/*
 * One-border right-or-wrong check on the absolute reading: index 0 means |value| is below
 * borders[0], and index 1 means it is at or above it.
 */
using UnityEngine;

public class AbsRightOrWrongTask : AbstractOneMeasurementTask
{
    public override void SetUp()
    {
        base.SetUp();

        measurementReactions.Add((BaseTaskBreaker.ExitType exitType) =>
        {
            Debug.Log("*****AbsRightOrWrongTask*****");
            Debug.Log(CurrentValue);
            int result = GetAbsResourceIndex(CurrentValue);
            Debug.Log(result);

            // reversed flips which side counts as right; Resume receives 1 for below the border
            // and 2 for at or above it.
            isSuccessfull = reversed ? result == 0 : result == 1;
            _exitType = exitType;
            Resume(result + 1);

        });
    }

    protected readonly int RESOURCE_COUNT = 3;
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
