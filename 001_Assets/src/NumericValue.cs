/*
 * Number block that holds an integer and an optional float, reports the float when one is set and
 * the integer otherwise, and renders its command as a fixed-width integer string. As an
 * IValueHolder it passes its value to the callback at once.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class NumericValue : Method, IValueHolder
{
    [SerializeField] protected GameObject prefab;

    [SerializeField] public float DefaultValue;

    /// <summary>
    /// NaN means no float was set, so Value falls back to IntValue.
    /// </summary>
    protected float _floatValue = float.NaN;

    public override MethodType Type => MethodType.Number;
    public override GameObject Prefab => prefab;
    public override string Command => formatValue(IntValue);
    protected override string FullLabel => Label;

    public int IntValue { get; set; }

    public float FloatValue
    {
        get { return _floatValue; }
        set { _floatValue = value; }
    }

    /// <summary>
    /// Values from -999 to 9999 are padded to four characters: 7 gives "0007", 42 gives "0042" and
    /// 1234 stays "1234"; negatives get trailing spaces, so -5 gives "-5  ", -42 gives "-42 " and
    /// -123 is unchanged.
    /// </summary>
    public static string formatValue(int val)
    {
        var command = val.ToString();

        if (val >= 0)
        {
            if (val < 1000)
                command = "0" + command;
            if (val < 100)
                command = "0" + command;
            if (val < 10)
                command = "0" + command;
        }
        else
        {
            if (val > -10)
                command += " ";
            if (val > -100)
                command += " ";
        }

        return command;
    }

    public virtual float Value
    {
        get
        {
            if (float.IsNaN(FloatValue))
                return IntValue;
            else
                return FloatValue;
        }
    }

    public void RetrieveValue(System.Action<float> callback)
    {
        callback(Value);
    }

    public bool IsInstantaneous => true;

    public override CodeSaveObject GetSaveObject()
    {
        return new CodeSaveObject
        {
            commandType = "NumericValue",
            className = Class.Id,
            methodName = Id,
            methods = null
        };
    }
}
