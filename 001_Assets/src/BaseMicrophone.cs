/*
 * Base microphone component: it starts and stops recording on the default device into the
 * recording field and mutes the game's audio listener while recording. The permission coroutine
 * reports through response or alreadyPermission. A successful report leads back to
 * StartRecordMicro.
 */
using System;
using System.Collections;
using UnityEngine;

public class BaseMicrophone : MonoBehaviour
{
	[SerializeField]
	private WindowInformation windowInformation;

	[SerializeField]
	private InformationWindowTextConfig permissionDeniedConfig;

	public const string DENIED_PERMISSION = "Denied permission";

	public const string DENIED_AND_DONT_ASK_AGAIN_PERMISSION = "Denied permission and dont ask again";

	public const int DEFAULT_FREQUENCY_MICRO = 16000;

	public const int MAX_RECORD_LENGTH = 300;

	protected AudioClip recording;

	/// <summary>
	/// True when Unity lists at least one audio input device.
	/// </summary>
	public bool CheckMicro => Microphone.devices.Length != 0;

	/// <summary>
	/// Exact, case-sensitive match: true for either of the two denial strings above, and false for
	/// anything else, including null.
	/// </summary>
	public static bool CheckDeniedPermission(string message)
	{
		if (message != "Denied permission")
		{
			return message == "Denied permission and dont ask again";
		}
		return true;
	}

	public static bool HasPermissionMicro => true;

	public IEnumerator RequestPermissionMicro(Action<bool> response, Action<bool> alreadyPermission)
	{
		if (!HasPermissionMicro)
		{
			response?.Invoke(HasPermissionMicro);
		}
		else
		{
			alreadyPermission?.Invoke(obj: true);
		}
		yield break;
	}

	private void HandlePermissionGranted(bool granted)
	{
		if (granted)
		{
			StartRecordMicro();
		}
	}

	public virtual void StartRecordMicro()
	{
		if (!HasPermissionMicro)
		{
			StartCoroutine(RequestPermissionMicro(HandlePermissionGranted, HandlePermissionGranted));
			return;
		}
		AudioManager.MuteAudioListener();
		// An empty device name means the default microphone.
		Microphone.GetDeviceCaps("", out var minFreq, out var maxFreq);
		// When GetDeviceCaps reports 0 for both limits (any rate accepted), 16000 Hz is used;
		// otherwise the device's maximum, e.g. 48000 when the caps are 8000 to 48000. The clip is
		// at most 300 seconds and does not loop.
		this.recording = Microphone.Start("", loop: false, MAX_RECORD_LENGTH, (minFreq == 0 && maxFreq == 0) ? DEFAULT_FREQUENCY_MICRO : maxFreq);
	}

	public virtual void StopRecordMicro()
	{
		AudioManager.UnMuteAudioListener();
		Microphone.End("");
		recording = null;
	}
}
