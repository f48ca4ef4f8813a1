/*
 * Shows sensor buttons for the current task: big buttons whose sensor type matches TaskManager's
 * sensorType, and small buttons for the other types, each only if its mission is not blocked.
 * Awake registers the static sensorPanel, collects each button's SensorButton and sets its type so
 * that Start can compare types. ResetStateButton colors each non-null button by whether
 * SensorsController reports its sensor as connected.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SensorPanel : MonoBehaviour
{   
    public static SensorPanel sensorPanel;
    public List<GameObject> bigButtons, smallButtons;

    List<SensorButton> sensorBoxes;

    void Start()
    {
        SensorType sensorType = TaskManager.taskManager.sensorType;

        foreach (GameObject sensorBox in bigButtons)
        {
            SensorButton sbox = sensorBox.GetComponent<SensorButton>();
            sensorBox.SetActive(sbox.SensorType == sensorType && sbox.ActivateButton);
        }

        foreach (GameObject sensorBox in smallButtons)
        {
            SensorButton sbox = sensorBox.GetComponent<SensorButton>();
            sensorBox.SetActive(sbox.SensorType != sensorType && sbox.ActivateButton);
        }

    }

    void Awake()
    {
        sensorPanel = this;

        // Capacity is the combined count; big buttons are added before small ones.
        sensorBoxes = new List<SensorButton>(smallButtons.Count + bigButtons.Count);
        foreach (GameObject sensorBox in bigButtons)
        {
            sensorBoxes.Add(sensorBox.GetComponent<SensorButton>());
            sensorBoxes.Last().SetSensorType();
        }

        foreach (GameObject sensorBox in smallButtons)
        {
            sensorBoxes.Add(sensorBox.GetComponent<SensorButton>());
            sensorBoxes.Last().SetSensorType();
        }
    }

    public void ResetStateButton()
    {       
        foreach(SensorButton sensorBox in sensorBoxes.Where(sensorBox => sensorBox != null))
        {
            if (SensorsController.sensorsController.GetSensor(sensorBox.SensorType).IsConnected)
                sensorBox.TurnOn();
            else
                sensorBox.TurnOff();
        }
    }
}
