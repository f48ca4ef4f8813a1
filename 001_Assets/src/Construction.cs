/*
 * An abstract block that holds child methods and runs them as one serial command. Command joins
 * the children's commands; Run sends the result and counts replies until LogCount is reached, then
 * stops. Each change to the child list asks CodeEditor to recalculate Require.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public abstract class Construction : Method {

    public const string COMMAND_DELIMITER = ":";
    [SerializeField] protected GameObject prefab;

    protected List<Method> methods = new List<Method> ();

    public bool IsInfinite {
        get {
            // _methodRunTime starts as NaN, so a construction counts as infinite until a subclass
            // sets a time.
            return Single.IsNaN(_methodRunTime);
        }
    }

    public virtual int MinMethods {
        get { return 1; }
    }

    public virtual int MaxMethods {
        get { return 1; }
    }

    public int MethodCount {
        get {
            return methods.Count;
        }
    }

    public override GameObject Prefab
    {
        get
        {
            return prefab;
        }
    }

    public override int LogCount
    {
        get
        {
            return 20;
        }
    }

    protected float _methodRunTime = Single.NaN;

    protected override string FullLabel {
        get {
            return Label;
        }
    }

    public int Require {
        get {
            // Positive means children are missing and negative means there are too many. With
            // MinMethods 1 and no children this returns 1; with MaxMethods 1 and three children it
            // returns -2.
            int methodCount = methods == null ? 0 : methods.Count;
            if (methodCount < MinMethods) {
                return MinMethods - methodCount; //нужно
            }
            if (methodCount > MaxMethods) {
                return MaxMethods - methodCount; //лишнее
            }
            return 0;
        }
    }

    protected State _state;

    public override string Command {
        get {
            if (methods == null || methods.Count == 0) {
                return null;
            }
            List<string> childCommands = new List<string> ();
            foreach (Method method in this.methods) {
                // One child without a command leaves the whole construction without one, and
                // RunCommandWithAutoStop then sends nothing.
                if (method.Command == null)
                    return null;
                childCommands.Add (method.Command);
            }
            return ConstructCommand (childCommands);
        }
    }

    public Method MethodAt (int index) {
        // Out-of-range indices yield null instead of throwing, and the GUI operand setup relies on
        // this to leave empty slots empty.
        if (index >= methods.Count || index < 0) {
            return null;
        }
        return methods[index];
    }

    public bool RemoveMethod (Method method) {
        int index = methods.IndexOf (method);
        if (index >= 0) {
            methods.Remove (method);
            CodeEditor.Instance.RecalculateRequire ();
            return true;
        }
        return false;
    }

    public void ClearMethods(){
        methods.Clear();
        CodeEditor.Instance.RecalculateRequire ();
    }

    public override bool AddMethod (Method method) {
        // Appending is allowed past MaxMethods; the overflow shows up as a negative Require.
        methods.Add (method);
        CodeEditor.Instance.RecalculateRequire ();
        return true;
    }

    public void FindEmptyMethod () {
    }

    public virtual string ConstructCommand (List<string> commands) {
        string command = "";
        foreach (var cmd in commands) {
            // Each command is followed by the delimiter, so children "a" and "b" give "a:b:".
            command += cmd + COMMAND_DELIMITER;
        }
        return command;
    }


    public override void Run (State state, Action<string> onStop) {
        // Same pattern as CommandSendMethod.Run: null keeps Method.Run from scheduling a stop, and
        // onStop is stored afterwards so the base does not clear it.
        RunCommandWithAutoStop (state, null);
        this.onStop = onStop;
    }

    protected void RunCommandWithAutoStop (State state, Action<string> onStop) {
        if (Command != null) {
            SerialArduinoDevice.Instance.Run (this.Command, OnGetLog);
        }
        base.Run (state, onStop);
    }

    protected override void OnGetLog (string log) {
        if (CommandSendMethod.IsMeaningFull (log)) {
            base.OnGetLog (log);
        }
        // Every reply counts toward LogCount, including the filtered strings that are not printed.
        if (++logsRecieved >= LogCount) {
            Stop ();
        }
    }

    public override void RunOnStop () {
        SerialArduinoDevice.Instance.RemoveResponseListener ();
        base.RunOnStop ();
    }

    public void InitList () {
        // Unlike ClearMethods, this swaps in a new list without asking CodeEditor to recalculate
        // Require.
        methods = new List<Method> ();
    }

    public virtual void RestoreFromSaveObject(CodeSaveObject saveObject)
    {

    }

    public virtual string GetLogInfo()
    {
        if(this is IfElse)
        {
            return (this as IfElse).GetLogInfo();
        }
        return (this as While).GetLogInfo();
    }
}
