/*
 * A strict greater-than comparison whose command joins the first child's command, the second
 * child's command and the literal 9999.
 */
using System.Collections.Generic;
public class Greater : Logical {
    public override string ConstructCommand (List<string> commands) {
        string result = methods[0].Command;
        NumericValue value = methods[1] as NumericValue;
        return result +  value.Command + 9999;
    }

    public override bool Operate (float op1, float op2) {
        return op1 > op2;
    }
}
