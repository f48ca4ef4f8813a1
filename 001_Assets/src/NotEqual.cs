/*
 * Inequality condition whose Operate negates Equal's result and whose Inversed reports true.
 */
using Newtonsoft.Json;
using UnityEngine;

public class NotEqual : Equal
{
    public new virtual bool Inversed => true;

    public override bool Operate(float op1, float op2)
    {
        return !base.Operate(op1, op2);
    } 
}
