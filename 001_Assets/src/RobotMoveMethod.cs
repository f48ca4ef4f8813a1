/*
 * Movement command whose text joins the base command, the current speed values, left and right
 * impulse counts and a wheel-sync flag. Run time comes from an attached timer or the default, and
 * the state moves by speed times run time.
 */
using Newtonsoft.Json;
using UnityEngine;

public class RobotMoveMethod : CommandSendMethod
{
    [SerializeField] protected Vector2 _moveDirection;
    [SerializeField] protected float _rotationAngle;


    [SerializeField] protected int standartLeftImpulseCount = 5;
    [SerializeField] protected int standartRightImpulseCount = 5;

    protected const string wheelsSynchro = "1";
    public override string Command
    {
        get
        {
            // E.g. with no timer and default counts of 5, the text ends in "005", "005" and then
            // "1".
            return base.Command + MoveSpeedProvider.Instance.StringValues + GetImpulse(standartLeftImpulseCount) + GetImpulse(standartRightImpulseCount) + wheelsSynchro;
        }
    }

    public float Distance => MoveSpeedProvider.Instance.RightValue * MethodRunTime;
    public Vector2 Speed => Distance * _moveDirection;

    public override float MethodRunTime
    {
        get
        {
            if (HasRunTimerValue)
                return RunTimer.Value;
            else
                return standartMethodTime;
        }
    }

    public override void Stop()
    {
        if(onStop == null)
            return;

        // onStop runs after a tenth of the run time, e.g. 2 s for 20; nothing is scheduled without
        // onStop.
        Invoke("RunOnStop", MethodRunTime * 0.1f);
    }

    protected override void UpdateState(State state)
    {
        var move = Speed;
        state.Move(move);
        state.Rotate(_rotationAngle);
        base.UpdateState(state);
    }

    public override CodeSaveObject GetSaveObject()
    {
        return new CodeSaveObject
        {
            commandType = "RobotMoveMethod",
            className = Class.Id,
            methodName = Id,
            methods = null
        };
    }

    protected virtual string GetImpulse(int standartImpulseCount)
    {
        // A timer's run time, truncated, replaces the default count: 12.7 gives "012", and with no
        // timer 5 gives "005".
        return (HasRunTimerValue ? (int)MethodRunTime : standartImpulseCount).ToString().PadLeft(3, '0');
    }
}
