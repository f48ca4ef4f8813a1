/*
 * Builds its command from the first child's command plus the second child's IntValue minus one and
 * plus one; Operate matches values closer than PRECISION.
 */
using System.Collections.Generic;
using UnityEngine;

public class Equal : Logical {

    public float PRECISION = 0.99f;
    
    public override string ConstructCommand (List<string> commands) {
        string result = methods[0].Command;
        NumericValue value = methods[1] as NumericValue;
        // IntValue 5 appends formatValue(4) then formatValue(6).
        return result + NumericValue.formatValue(value.IntValue -1) + NumericValue.formatValue(value.IntValue + 1);
    }

    public override bool Operate (float op1, float op2) {
        return Mathf.Abs(op1 - op2) <PRECISION;
    }
}
