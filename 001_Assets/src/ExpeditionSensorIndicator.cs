/*
 * A sensor indicator that starts with the green background hidden and with the red and yellow
 * backgrounds enabled, and shows the icon for the current sensor type. Sensor connect and
 * disconnect events are turned into SetConnected calls.
 */
using Assets.Scripts.Baloon;
using UnityEngine;
using UnityEngine.UI;

public class ExpeditionSensorIndicator : SensorIndicator
{
    /// <summary>
    /// This is null when the shared base instance is not an ExpeditionSensorIndicator.
    /// </summary>
    public new static ExpeditionSensorIndicator Instance => SensorIndicator.Instance as ExpeditionSensorIndicator;

    protected override void Start()
    {
        base.Start();
    }

    private void OnDisable()
    {
    }

    public override void Init()
    {
        bgGreen.SetActive(false);
        (this._icons[SensorsController.TypedInstance.ActualSensorType] as Image).enabled = true;
        bgRed.enabled = true;
        bgYellow.enabled = true;
    }

    private void OnConnectSensor()
    {
        SetConnected(true);
    }

    private void OnDisconnectSensor()
    {
        SetConnected(false);
    }
}
