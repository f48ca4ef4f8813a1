/*
 * A button for one of eight sensor missions, which also shows the mission's loading progress. In
 * the Obolochka build, Start adds no click handler. Otherwise a blocked mission's button opens the
 * blocked window under a shadow, and a free mission's button starts the mission once. Static
 * helpers map each Mission to its sensor type and its location string, and back.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MissionBox : MissionLoadingTextGUI
{
    [SerializeField]
    private Button missionButton = default;
    [SerializeField]
    private GameObject shadow = default;

    private void Start()
    {
        if (VersionController.Instance.Build != Build.Obolochka)
        {
            if (NaurashaMainControl.instance.blockedScene.Contains(mission))
            {
                // A blocked mission's button keeps opening the blocked window on every click.
                missionButton.onClick.AddListener(() => NaurashaMainControl.instance.ShowBlockedWindow(true));
                shadow.SetActive(true);
            }
            else
            {
                missionButton.onClick.AddListener(() => 
                {
                    StartMission(); 
                    // All listeners are removed after the first click, so the mission cannot be
                    // started twice from this button.
                    missionButton.onClick.RemoveAllListeners();
                });
                shadow.SetActive(false);
            }
        }
    }

    public enum Mission
    {
        Mission1,
        Mission2,
        Mission3,
        Mission4,
        Mission5,
        Mission6,
        Mission7,
        Mission8
    }

    /// <summary>
    /// Unmatched values fall back to Temperature.
    /// </summary>
    public static SensorType GetTypeOfMission(Mission mission) => mission switch
    {
        Mission.Mission1 => SensorType.Temperature,
        Mission.Mission2 => SensorType.Light,
        Mission.Mission3 => SensorType.Sound,
        Mission.Mission4 => SensorType.Magnet,
        Mission.Mission5 => SensorType.Electricity,
        Mission.Mission6 => SensorType.Ph,
        Mission.Mission7 => SensorType.Pulse,
        Mission.Mission8 => SensorType.Power,
        _ => SensorType.Temperature
    };

    /// <summary>
    /// Inverse of TaskLocationToMission for the eight missions: for example, Mission7 gives "puls"
    /// and "puls" gives Mission7.
    /// </summary>
    public static string GetLocation(Mission m)
    {
        switch (m)
        {
            case Mission.Mission1:
                return "temperature";
            case Mission.Mission2:
                return "light";
            case Mission.Mission3:
                return "sound";
            case Mission.Mission4:
                return "magnet";
            case Mission.Mission5:
                return "electricity";
            case Mission.Mission6:
                return "ph";
            case Mission.Mission7:
                return "puls";
            case Mission.Mission8:
                return "power";
            default:
                return "unknown";
        }
    }

    public static Mission TaskLocationToMission(string location)
    {
        switch (location)
        {
            case "temperature":
                return Mission.Mission1;
            case "light":
                return Mission.Mission2;
            case "sound":
                return Mission.Mission3;
            case "magnet":
                return Mission.Mission4;
            case "electricity":
                return Mission.Mission5;
            case "ph":
                return Mission.Mission6;
            case "puls":
                return Mission.Mission7;
            case "power":
                return Mission.Mission8;
            default:
                // An unknown string is logged as an error and treated as Mission1.
                Debug.LogError("Wrong location!");
                return Mission.Mission1;
        }
    }

    public string GetCurrentLocation() => GetLocation(mission);

    public void StartMission() => NaurashaMainControl.instance.StartMission(mission);

    void SetButtonInteraction(bool interactable) => missionButton.interactable = interactable;
    void SetShadowActive(bool active) => shadow.SetActive(active);
    
    public override void StartLoading(long loadingCount, long loadedAlready)
    {
        base.StartLoading(loadingCount, loadedAlready);
    }

    /// <summary>
    /// When loading finishes, the shadow is removed and the button is made clickable.
    /// </summary>
    public override void FinishLoading()
    {
        base.FinishLoading();
        SetShadowActive(false);
        SetButtonInteraction(true);
    }
}
