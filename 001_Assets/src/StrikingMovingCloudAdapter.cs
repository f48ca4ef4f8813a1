/*
 * Extends the period config with an optional movement config, and forwards init and reset calls to
 * the horizontal movement.
 */
using UnityEngine;

public class StrikingMovingCloudAdapter : StrikingCloudAdapter, IMovable
{
    [SerializeField]
    protected HorizontalMovement _movement;

    //Первое значение конфига обрабатывает родитель, второе (если есть) - перемещение
    private const char COFIG_DIVIDER = ',';

    public override void Configure(string config)
    {
        // For example, "2,5" sets period 2 and passes "5" to the movement; any parts after the
        // second are ignored.
        var configs = config.Split(COFIG_DIVIDER);
        base.Configure(configs[0]);
        if (configs.Length < 2) return;
        _movement.Configure(configs[1]);
    }

    public void AfterMove()
    {
        _movement.Init();
    }

    public override void Reset()
    {
        _movement.Reset();
    }
}
