/*
 * One-measurement task that bands the absolute reading against two borders and succeeds only in
 * the middle band.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AbsMeasureTask : AbstractOneMeasurementTask
{
    public override void SetUp()
    {
        base.SetUp();
        
        measurementReactions.Add((BaseTaskBreaker.ExitType exitType) =>
        {
            Debug.Log("*****AbsMeasureTask*****");
            Debug.Log(CurrentValue);
            // Example with borders [10, 20]: -15 becomes 15, which is not below 10 but is below
            // 20, so the index is 1, the task succeeds and Resume gets 2.
            int result = GetResourceIndex(Math.Abs(CurrentValue), 0);
            Debug.Log(result);

            isSuccessfull = result == 1;
            _exitType = exitType;
            Resume(result + 1);

        });
    }

    protected readonly int RESOURCE_COUNT = 4;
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
            return 2;
        }
    }
}
