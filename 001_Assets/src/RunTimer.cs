/*
 * Repeat-type timer value that reads zero as NaN, meaning no timer, and whose run leaves the state
 * unchanged.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Assertions;

public class RunTimer : InstantMethod, IRunTimer
{

    public override float Value => base.Value == 0 ? float.NaN : base.Value;
    public override MethodType Type => MethodType.Repeat;

    protected override void UpdateState(State state) { }
}
