/*
 * Gives each view row the data element at the same index, and null to rows past the end of the
 * data.
 */
using Assets.Scripts.CL.UI;

public class SubSensorsView : FlexibleSizeDataView<SubSensorDataAndCallbacks, SubSensorGUI>
{
	public override void SetUpView()
	{
		for (var i = 0; i < ViewElements.Count; i++)
		{
			ViewElements[i].SetData(dataElements.Count > i ? dataElements[i] : null);
		}
	}
}
