/*
 * List row for a webcam: shows the device name when given data and calls ShowModel(false) for
 * null. A click passes the device to the entry's callback, then closes WebcamListWindow.
 */
using TMPro;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
	public class WebcamEntryGUI : ClickableDataHolderGUI<WebcamEntryData>
	{
		[SerializeField]
		private TMP_Text webcamName;

		public override void SetData(WebcamEntryData newData)
		{
			base.SetData(newData);

			if (newData != null)
			{
				Init();
				ShowModel(true);
			}
			else
			{
				ShowModel(false);
			}
		}

		private void Init()
		{
			webcamName.text = data.Webcam.name;
		}

		override public void OnClick()
		{
			data.OnWebcamChosen(data.Webcam);
			WebcamListWindow.Instance.Exit();
		}
	}
}
