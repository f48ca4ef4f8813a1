/*
 * Pairs one webcam device with the callback to run when the user picks it from the list.
 */
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
	public class WebcamEntryData
	{
		public WebCamDevice Webcam { get; private set; }

		public System.Action<WebCamDevice> OnWebcamChosen { get; private set; }

		public WebcamEntryData(WebCamDevice webcam, System.Action<WebCamDevice> onWebcamChosen)
		{
			Webcam = webcam;
			OnWebcamChosen = onWebcamChosen;
		}
	}
}
