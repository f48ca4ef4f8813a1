public class SensorConnectQuest : Quest {
    /// <summary>
    /// On start, waits for a sensor connection, then completes as a priority quest after an NPC
    /// reaction.
    /// </summary>
    public override void Start() {
        base.Start();
        SceneSensorConnector.instance.DoWhenSensorConnected(() => {
            Npc.React(0, () => {
                CompletePriorityQuest(null);
            });
        });
    }
}
