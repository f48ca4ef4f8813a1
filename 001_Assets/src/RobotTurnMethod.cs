/*
 * Turn variant that multiplies the impulse counts and the stop delay by the run time when the
 * block is continued and not repeatable.
 */
using UnityEngine;

public class RobotTurnMethod : RobotMoveMethod
{
    public override void Stop()
    {
        if (onStop == null)
            return;

        if (IsContinued && !repeatable)
            Invoke("RunOnStop", MethodRunTime * standartMethodTime * 0.1f);
        else
            Invoke("RunOnStop", standartMethodTime * 0.1f);
    }


    protected override string GetImpulse(int standartImpulseCount)
    {
        // E.g. a count of 5 with a run time of 3 gives "015".
        return (IsContinued && !repeatable ? 
               standartImpulseCount * (int)MethodRunTime : standartImpulseCount)
               .ToString().PadLeft(3, '0');
    }
}
