/*
 * Less-than condition in which Operate returns op1 < op2.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class Less : Logical
{
    public override string ConstructCommand(List<string> commands)
    {
        float firstVal;
        // If commands[0] parses as a number, methods[1] is written first and methods[0], cast to
        // NumericValue, last.
        if(float.TryParse(commands[0], out firstVal))
            return $"{methods[1].Command}{-999}{((NumericValue)methods[0]).Command}";
        else
            return $"{methods[0].Command}{-999}{((NumericValue)methods[1]).Command}";
    }

    public override bool Operate(float op1, float op2)
    {
        return op1 < op2;
    }
}
