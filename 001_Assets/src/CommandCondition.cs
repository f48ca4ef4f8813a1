/*
 * A serial command block that can also supply a value: RetrieveValue sends the command and passes
 * the first numeric reply to a one-shot callback. Other replies fall through to the
 * CommandSendMethod log handling. Value is always NaN, so callers must use the callback.
 */
using System;
using System.Globalization;
using UnityEngine;


public class CommandCondition : CommandSendMethod, IValueHolder
{
    protected Action<float> valueCallback;

    public override MethodType Type
    {
        // Ids "temperature" and "light" count as sensors, so they land in a different type filter
        // than every other id.
        get { return (Id == "temperature" || Id == "light") ? MethodType.Sensors : MethodType.Commands; }
    }

    public bool IsInstantaneous
    {
        get { return false; }
    }

    public float Value
    {
        get { return Single.NaN; }
    }

    public void RetrieveValue(Action<float> callback)
    {
        SerialArduinoDevice robot = (SerialArduinoDevice) _class;

        logsRecieved = 0;
        log = "";

        valueCallback = callback;
        robot.Run(_command, OnGetLog);
    }

    protected override void OnGetLog(string log)
    {
        if (spam.Contains(log))
            return;

        if (IsCommonLog(log))
        {
            base.OnGetLog(log);
            return;
        }

        try {
            if (valueCallback != null)
            {
                // Parsing uses the invariant culture, so "23.5" yields 23.5. A reply that does not
                // parse throws into the catch below, which leaves the callback and listener in
                // place for the next reply.
                var answer = Convert.ToSingle(log, CultureInfo.InvariantCulture);
                ((SerialArduinoDevice) _class).RemoveResponseListener();
                // The field is cleared before the call, so only the first parsed reply reaches the
                // callback.
                var callback = valueCallback;
                valueCallback = null;
                callback(answer);
            }else
                base.OnGetLog(log);
        } catch (Exception e) {
            Debug.Log(e.Message);
        }
    }

    public override CodeSaveObject GetSaveObject()
    {
        return new CodeSaveObject
        {
            commandType = "CommandCondition",
            className = Class.Id,
            methodName = this.Id,
            methods = null
        };
    }
}
