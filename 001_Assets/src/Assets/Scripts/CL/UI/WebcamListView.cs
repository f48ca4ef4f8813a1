/*
 * Gives each row the data entry at its index; rows beyond the data count receive null and are
 * hidden.
 */
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
	public class WebcamListView : FlexibleSizeDataView<WebcamEntryData, WebcamEntryGUI>
	{
		public override void SetUpView()
		{
			for (int i = 0; i < ViewElements.Count; i++)
			{
				ViewElements[i].SetData(dataElements.Count > i ? dataElements[i] : null);
			}
		}
	}
}
