/*
 * Exiting the cards menu restores normal time, runs the pause exit, then refreshes the balloon GUI
 * from the sensor's connection state.
 */
using UnityEngine;

public class CardsMenuState : PauseState
{
    public override void Exit()
    {
        Time.timeScale = 1f;
        base.Exit();

        if (SensorsController.sensorsController.CurrentSensor.IsConnected)
        {
            AirBaloonController.instance.OnSensorConnect();
        }
        else
        {
            AirBaloonController.instance.OnSensorDisconnect();
        }
    }
}
