/*
 * Command block with a fixed 0.01 s run time; it keeps NumericValue's number handling and saves
 * under the InstantMethod command type.
 */
using Newtonsoft.Json;

public class InstantMethod : NumericValue
{
    public override MethodType Type => MethodType.Commands;
    public override float MethodRunTime => 0.01f;


    public override CodeSaveObject GetSaveObject()
    {
        return new CodeSaveObject
        {
            commandType = "InstantMethod",
            className = Class.Id,
            methodName = Id,
            methods = null
        };
    }
}
