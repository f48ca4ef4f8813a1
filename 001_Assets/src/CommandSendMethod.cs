/*
 * A block that sends its serialized command string over the serial device and waits for replies.
 * Run starts the command with OnGetLog as the response listener. OnGetLog prints replies other
 * than the ping, and once LogCount replies have arrived it removes the listener and schedules the
 * stop callback after MethodRunTime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CommandSendMethod : Method
{

    [SerializeField]
    protected string _command;

    public const string PONG = "pong";
    protected static readonly HashSet<string> spam = new HashSet<string>(new[] { "pong", "temp", "lux" });

    public override MethodType Type { get { return MethodType.Commands; } }

    public override int LogCount
    {
        get
        {
            return 1;
        }
    }

    public override string Command
    {
        get
        {
            return _command;
        }
    }

    public override void Run(State state, Action<string> onStop)
    {
        SerialArduinoDevice robot = (SerialArduinoDevice) _class;

        logsRecieved = 0;
        log = "";

        robot.Run(Command, OnGetLog);
        // Passing null makes Method.Run print and update state without scheduling a stop. onStop
        // is assigned afterwards because Method.Run overwrites that field.
        base.Run(state, null);
        this.onStop = onStop;
    }

    protected override void OnGetLog(string log)
    {
        if (PONG.Equals(log))
            return;

        if (IsCommonLog(log))
        {
            base.OnGetLog(log);
            return;
        }

        // Replies accumulate with a trailing space and the whole text is reprinted, so "ok"
        // becomes "ok ". With LogCount 1, that first reply also stops the run.
        this.log += log + " ";
        base.OnGetLog(this.log);

        if (++logsRecieved >= LogCount)
        {
            ((SerialArduinoDevice) _class).RemoveResponseListener();
            Stop();
        }
    }

    public static bool IsMeaningFull(string log)
    {
        return !spam.Contains(log);
    }

    public override float MethodRunTime
    {
        get
        {
            if (HasRunTimerValue)
            {
                return RunTimer.Value;
            }
            else
                return 2.1f;
        }
    }

    public override void RunOnStop()
    {
        SerialArduinoDevice.Instance.RemoveResponseListener();
        base.RunOnStop();
    }

    public override CodeSaveObject GetSaveObject()
    {
        return new CodeSaveObject
        {
            commandType = "CommandSendMethod",
            className = Class.Id,
            methodName = this.Id,
            methods = null
        };
    }
}
