/*
 * Bundles the three callbacks a simulation uses: a test for leaving the simulation, and handlers
 * for a sensor being found or not found.
 */
using static Assets.Scripts.Naurasha.MissionControl;
using Authorization;
using System;

public struct SimulationApi
{
    public readonly Func<bool> exitSimulation;
    public readonly Action foundSensor;
    public readonly Action notFoundSensor;

    public SimulationApi(Func<bool> exitSimulation, Action foundSensor, Action notFoundSensor)
    {
        this.exitSimulation = exitSimulation;
        this.foundSensor = foundSensor;
        this.notFoundSensor = notFoundSensor;
    }

    public static SimulationApi JapaneseSimulationApi()
    {
        return new SimulationApi(
            exitSimulation: () => AuthorizationController.Instance.IsAuthorized,
            foundSensor: () => missionControl.OnHasConnected(true),
            notFoundSensor: () => missionControl.OnHasConnected(false)
        );
    }
    public static SimulationApi RussianSimulationApi()
    {
        return new SimulationApi(
            exitSimulation: () => AuthorizationController.Instance.IsAuthorized,
            foundSensor: () => missionControl.OnHasConnected(true),
            notFoundSensor: () => missionControl.OnHasConnected(false)
        );
    }
    public static SimulationApi ChooseSimulationApi()
    {
        // Only Version.JapanSchool gets the Japanese set; any other version gets the Russian one.
        // Both factories build the same delegates: exit once authorized, and report the connection
        // result through missionControl.OnHasConnected.
        if (VersionController.Instance.Version == Version.JapanSchool)
        {
            return JapaneseSimulationApi();
        }

        return RussianSimulationApi();
    }
}
