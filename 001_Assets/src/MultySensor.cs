/*
 * A collapsible group for one multi-channel sensor: a header plus a list of sub-sensor rows. Init
 * must run first. It stores the sub-sensor data, the configuration window and the channel type,
 * builds one list element per sub-sensor, and then initialises the header. The click callback
 * given to each row depends on the channel type. The toggle and selection methods work on the rows
 * the view has built, not on the stored data.
 */
using System.Collections.Generic;
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A window consisting of a heading and a collapsed list of sensors for single chosen profile
/// </summary>
public class MultySensor : MonoBehaviour
{
    [SerializeField] private MultySensorHeader headerOfMultySensor;
    [SerializeField] private SubSensorsView subSensorsList;
    [SerializeField] private Toggle sensorToggle;

    private List<SubSensorData> subSensorDatas;
    private IWidgetConfiguration configManager;

    private SensorChannelType sensorChannelType;
    
    private const string HEX_LOADING_STATE = "#ffff00";

    /// <summary>
    /// Sets IsInteractable on every data element and then assigns the same list back to
    /// DataElements, so the view receives it again through that setter.
    /// </summary>
    public void SetInteractabilityOfAllSensors(bool state)
    {
        var elements = subSensorsList.DataElements;
        foreach (var data in elements)
        {
            data.IsInteractable = state;
        }

        subSensorsList.DataElements = elements;
    }

    /// <summary>
    /// Initialize MultySensorHeader
    /// </summary>
    public void Init(List<SubSensorData> subSensorDatas, IWidgetConfiguration configManager, SensorChannelType sensorChannelType, string headerName)
    {
        this.subSensorDatas = subSensorDatas;
        this.configManager = configManager;
        this.sensorChannelType = sensorChannelType;
        BuildDataForSubSensorsList();
        headerOfMultySensor.Init(subSensorDatas, configManager, headerName);
    }


    /// <summary>
    /// Preparing data for SubSensorList
    /// </summary>
    private void BuildDataForSubSensorsList()
    {
        // This empty delegate is the default for channel types other than Multi and
        // WithVirtualChannels, so every row gets a callback that is never null.
        System.Action<SensorDataForWidget> callback = delegate(SensorDataForWidget data) { };

        if (sensorChannelType == SensorChannelType.Multi)
        {
            callback = SubSensorClicked;
        }
        else if (sensorChannelType == SensorChannelType.WithVirtualChannels)
        {
            callback = SimulateSubSensorClicked;
        }
        
        //Fill data by callback of clicking on list element
        var dataElements = new List<SubSensorDataAndCallbacks>();
        foreach (var subSensorData in subSensorDatas)
        {
            dataElements.Add(new SubSensorDataAndCallbacks(subSensorData, callback, true));
        }

        subSensorsList.DataElements = dataElements;
    }

    private void SubSensorClicked(SensorDataForWidget sensorData)
    {
    }

    /// <summary>
    /// For channels with virtual channels, clicking a row tells the configuration window which
    /// sensor is chosen.
    /// </summary>
    private void SimulateSubSensorClicked(SensorDataForWidget sensorData)
    {
        configManager.SetChosenSensor(sensorData);
    }

    public void SetToggle(bool isOn)
    {
        sensorToggle.isOn = isOn;
        // Sets the group toggle first, then sets every row view to the same state.
        foreach (var subSensor in subSensorsList.ViewElements)
        {
            subSensor.SetToggle(isOn);
        }
    }

    public List<SensorDataForWidget> GetSelectedSubSensors()
    {
        var result = new List<SensorDataForWidget>();

        foreach (var subSensor in subSensorsList.ViewElements)
        {
            // Inactive rows are skipped even if their toggle is still on.
            if (subSensor.gameObject.activeSelf && subSensor.IsSelected())
            {
                result.Add(subSensor.GetSensorData());
            }
        }

        return result;
    }
}
