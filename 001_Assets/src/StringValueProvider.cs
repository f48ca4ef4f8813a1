using UnityEngine;

/// <summary>
/// Base class for classes that provide string values
/// </summary>
public class StringValueProvider : MonoBehaviour, IValueConsumer
{
    /// <summary>
    /// Value of the right wheel
    /// </summary>
    protected int _rightValue;
    /// <summary>
    /// Gets or sets the value of the right wheel.
    /// </summary>
    public int RightValue {
        get { return _rightValue; }
        // The formatted string is refreshed on every set, so StringValues always matches the
        // current values.
        set { _rightValue = value; _stringRightValue = format(value); }
    }
    /// <summary>
    /// Value of the left wheel
    /// </summary>
    protected int _leftValue;
    /// <summary>
    /// Gets or sets the value of the left wheel.
    /// </summary>
    public int LeftValue {
        get { return _leftValue; }
        set { _leftValue =  value; _stringLeftValue = format(value); }
    }


    /// <summary>
    /// Formats the given integer value to a string representation.
    /// </summary>
    /// <param name="value">The integer value to format.</param>
    /// <returns>A string representation of the given integer value.</returns>
    protected virtual string format (int value)
    {
        return NumericValue.formatValue (value);
    }

    /// <summary>
    /// Gets the string representation of the accelerated speed. Converts accelerated speed to a code for communication with robot.
    /// </summary>
    public string AcceleratedStringValues
    {
        get
        {
            // The faster side stays at 255 and the other drops by the difference: left 200 and
            // right 150 give a difference of 50, so the left side is 255 and the right side is
            // 205.
            int speed = _leftValue - _rightValue;
            if (speed == 0)
            {
                return format(255) + format(255);
            }
            if (speed > 0)
            {
                return format(255) + format(255 - speed);
            }
            // A negative difference reduces the left side instead; a difference beyond 255 gives a
            // negative number to format.
            return format(255 + speed) + format(255);
        }
    }
    /// <summary>
    /// String formatted representation of right wheel value
    /// </summary>
    protected string _stringRightValue = "";
    /// <summary>
    /// String formatted representation of left wheel value
    /// </summary>
    protected string _stringLeftValue = "";
    /// <summary>
    /// Gets the string formatted representation of the left and right wheel values.
    /// </summary>
    public string StringValues { get {
            // The left value always comes before the right value in the string.
            return _stringLeftValue + _stringRightValue;
        } }
}
