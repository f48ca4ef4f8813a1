/*
 * Fills the device entry views from dataElements, shows the sensor objects when any data exists
 * and otherwise the no-sensor message, then rebuilds the layout.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.CL.UI;

public class WidgetConfigureDeviceListView : FlexibleSizeDataView<DeviceEntryData, DeviceEntryGUI>
{
	[SerializeField] private GameObject[] sensorObjects;
	[SerializeField] private GameObject msgNoSensorAttached;

	public override void SetUpView()
	{
		bool isDataExist = dataElements.Count > 0;
		UpdateStateOfSensorObjects(isDataExist);
		UpdateStateOfNoSensorMsg(!isDataExist);

		for (int i = 0; i < ViewElements.Count; i++)
		{
			// Views beyond the data count get null, e.g. 2 entries and 4 views leave the last two
			// with null data.
			ViewElements[i].SetData(dataElements.Count > i ? dataElements[i] : null);
		}

		// Forces the layout to recompute now so the changed entries are sized this frame.
		LayoutRebuilder.ForceRebuildLayoutImmediate(parentTransform as RectTransform);
	}

	private void UpdateStateOfSensorObjects(bool state)
	{
		foreach (GameObject sensorObject in sensorObjects)
		{
			sensorObject.SetActive(state);
		}
	}

	private void UpdateStateOfNoSensorMsg(bool state)
	{
		msgNoSensorAttached.SetActive(state);
	}
}
