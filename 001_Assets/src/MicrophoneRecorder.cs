using System;
using System.Collections;
using System.IO;
using System.Threading;
using UnityEngine;

/// <summary>
/// Records from the default microphone, trims the clip to the time actually recorded, saves it as
/// WAV and hands the path and bytes to SaveRecordingFile. It also plays clips back with an optional
/// after-play callback. autoStopRecordCoroutine also serves as the in-progress flag:
/// StartRecordMicro sets it, ResetRecord clears it, and Stop and Cancel do nothing while it is
/// null. Update checks each frame that a microphone is still present.
/// </summary>
public class MicrophoneRecorder : BaseMicrophone, ISaveRecordingFile
{
	[SerializeField]
	private AudioSource audioSource;

	[SerializeField]
	private GameObject recordMarker;

	[SerializeField]
	private GameObject bigStopButton;

	public Action<string, byte[]> SaveRecordingFile { get; set; }
	
	/// <summary>
	/// Defaults to an empty delegate so Update can call it without a null check.
	/// </summary>
	public Action<bool> CheckMicroAction = delegate
	{
	};

	protected CancellationTokenSource stopPlayingToken;

	private float startRecordingTime;

	private Coroutine autoStopRecordCoroutine;

	private const float MAX_RECORD_LENGTH_FLOAT = 300f;

	private void Update()
{
	if (CheckMicro)
	{
		CheckMicroAction(true);
	}
	else
	{
		CheckMicroAction(false);
		// When the microphone disappears mid-recording, what was recorded so far is saved.
		if (recording != null)
		{
			StopRecordMicro();
		}
	}
}

	public override void StartRecordMicro()
	{
		base.StartRecordMicro();
		if (HasPermissionMicro)
		{
			QuestController.ShutUpEveryoneNPC();
			startRecordingTime = Time.time;
			recordMarker.SetActive(value: true);
			ShowBigStopButton(show: true);
			// This coroutine calls StopRecordMicro after 300 real-time seconds, which caps the
			// recording length.
			autoStopRecordCoroutine = StartCoroutine(AutoStopRecordMicro());
		}
	}

	public override void StopRecordMicro()
	{
		if (autoStopRecordCoroutine == null)
		{
			return;
		}
		// The clip is sized for 300 s, so only the elapsed part is copied. For example, 4.5 s at
		// 16000 Hz gives 72000 samples.
		int sampleCount = (int)((Time.time - startRecordingTime) * recording.frequency);
		AudioClip audioClip = AudioClip.Create(recording.name, sampleCount, recording.channels, recording.frequency, stream: false);
		float[] samples = new float[sampleCount];
		recording.GetData(samples, 0);
		audioClip.SetData(samples, 0);
		recording = audioClip;
		SaveClipToFile();
		ResetRecord();
	}

	/// <summary>
	/// Ends the recording without saving anything.
	/// </summary>
	public void CancelRecordMicro()
	{
		if (!(autoStopRecordCoroutine == null))
		{
			ResetRecord();
		}
	}

	private void ResetRecord()
	{
		StopCoroutine(autoStopRecordCoroutine);
		AudioManager.UnMuteAudioListener();
		ShowBigStopButton(show: false);
		Microphone.End("");
		recordMarker.SetActive(value: false);
		recording = null;
		autoStopRecordCoroutine = null;
	}

	private IEnumerator AutoStopRecordMicro()
	{
		yield return new WaitForSecondsRealtime(MAX_RECORD_LENGTH_FLOAT);
		StopRecordMicro();
	}

	private void ShowBigStopButton(bool show)
	{
		bigStopButton.SetActive(show);
	}

	public void PlayMicroVoice()
	{
		PlayMicroVoice(recording, null);
	}

	public void PlayMicroVoice(AudioClip clip, Action afterPlaying)
	{
		audioSource.clip = clip;
		audioSource.Play();
		if (afterPlaying != null)
		{
			// The clip length is converted to milliseconds, e.g. 2.5 s becomes 2500.
			AfterPlayCustomClip((int)(audioSource.clip.length * 1000), afterPlaying);
		}
	}

	private async void AfterPlayCustomClip(int delay, Action actionAfterPlaying)
	{
		stopPlayingToken = new CancellationTokenSource();
		// Waits the clip length plus 100 ms and runs the callback only when DelayOrCancelling
		// returns true. StopCustomClip cancels this token.
		if (await UniTaskExtension.DelayOrCancelling(delay + 100, stopPlayingToken))
		{
			actionAfterPlaying();
		}
	}

	public void StopCustomClip()
	{
		audioSource.Stop();
		stopPlayingToken?.Cancel();
	}

	public void SaveClipToFile()
	{
		// Writes the WAV under a date-based file name, then reads the file back so
		// SaveRecordingFile gets both the path and the bytes. SaveRecordingFile must be set first,
		// because invoking a null delegate throws.
		string filePath = SoundResourceLoader.Instance.GetCustomVoiceOverPath(FileExplorerManager.CreateDateFilename(".wav"));
		SaveWav.Save(filePath, recording);
		SaveRecordingFile(filePath, File.ReadAllBytes(filePath));
	}
}
