using UnityEngine;

/// <summary>
/// Provides speed for forward , backward and other *MOVE* commands
/// </summary>
public class MoveSpeedProvider : StringValueProvider
{

    /// <summary>
    /// Gets or sets the singleton instance of the MoveSpeedProvider class.
    /// </summary>
    public static MoveSpeedProvider Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
        // Both wheels start at 200 on Awake.
        RightValue = 200;
        LeftValue = 200;
    }

    protected override string format(int val)
    {
        // The value is zero-padded to three digits, so 7 becomes "007" and 45 becomes "045";
        // values over 999 stay longer than three digits.
        var format = val.ToString();
        if (val < 100)
        {
            format = "0" + format;
        }
        if (val < 10)
        {
            format = "0" + format;
        }
        return format;
    }


}
