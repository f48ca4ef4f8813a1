/*
 * Header row of a multi-channel sensor group. Init stores the sub-sensor list and the
 * configuration window and shows the header name. BuildChosenSensorData returns the SensorData of
 * every stored sub-sensor, in list order.
 */
using System.Collections.Generic;
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Header for multisensor channel in configuration window
/// </summary>
public class MultySensorHeader : MonoBehaviour
{
    [SerializeField] private Button headerButton;
    [SerializeField] private TextMeshProUGUI headerName;

    private List<SubSensorData> subSensorDatas;
    private IWidgetConfiguration configWindow;

    private void Awake()
    {
    }

    /// <summary>
    /// Initializa header with chosen data and name
    /// </summary>
    public void Init(List<SubSensorData> subSensorDatas, IWidgetConfiguration configWindow, string headerName)
    {
        this.subSensorDatas = subSensorDatas;
        this.configWindow = configWindow;
        this.headerName.text = headerName;
    }

    private List<SensorDataForWidget> BuildChosenSensorData()
    {
        var chosenSensorData = new List<SensorDataForWidget>();

        // Init must run first; until then subSensorDatas is null and this loop would throw.
        foreach (var data in subSensorDatas)
        {
            chosenSensorData.Add(data.SensorData);
        }

        return chosenSensorData;
    }

    public void OnClick()
    {
    }
}
