/*
 * Drives a horizontal mover and a sleeping vertical mover from one comma-separated config. "10,3"
 * sets amplitude 10 horizontally and 3 vertically, then derives the vertical sleep time from the
 * horizontal period. AfterMove and Reset pass through to both movers.
 */
using UnityEngine;

public class TornadoAdaptor : MonoBehaviour, IMovable, IConfigurable
{
    [SerializeField] protected HorizontalMovement _horizontal;
    [SerializeField] protected VerticalSleepingMovement _vertical;

    private const char COFIG_DIVIDER = ',';

    public void AfterMove()
    {
        _horizontal.Init();
        _vertical.Init();
    }

    public void Configure(string config)
    {
        var configParts = config.Split(COFIG_DIVIDER);
        _horizontal.Configure(configParts[0]);
        if (configParts.Length < 2)
            return;
        _vertical.Configure(configParts[1]);
        _vertical.ConfigureSleep(_horizontal.Period);
    }

    public void Reset()
    {
        _vertical.Reset();
        _horizontal.Reset();
    }
}
