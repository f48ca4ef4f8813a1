/*
 * Movement command sent to a serial Arduino device with accelerated speed values, while the
 * robot's state is moved and rotated by the configured direction and angle.
 */
using Newtonsoft.Json;
using UnityEngine;

public class RobotAccelerationMethod : CommandSendMethod
{
    [SerializeField] protected Vector2 _moveDirection;
    [SerializeField] protected float _rotationAngle;

    public override string Command => base.Command + MoveSpeedProvider.Instance.StringValues;


    /// <summary>
    /// Distance is speed times run time, e.g. 2 × 1.5 = 3, and Speed scales the direction by that
    /// distance.
    /// </summary>
    public float Distance => MoveSpeedProvider.Instance.RightValue * MethodRunTime;
    public Vector2 Speed => Distance*_moveDirection;

    public override void Run(State state, System.Action<string> onStop)
    {
        var usbArduino = ((SerialArduinoDevice)_class);
        logsRecieved = 0;
        log = "";

        // The text sent uses AcceleratedStringValues, not the StringValues that Command reports.
        usbArduino.Run(base.Command + MoveSpeedProvider.Instance.AcceleratedStringValues, OnGetLog);

        this.onStop = onStop;
        Print();
        UpdateState(state);

        // Without onStop the command is only sent; Stop runs only after onStop has been stored.
        if (onStop == null)
            return;
        Stop();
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
            commandType = "RobotAccelerationMethod",
            className = Class.Id,
            methodName = Id,
            methods = null
        };
    }
}
