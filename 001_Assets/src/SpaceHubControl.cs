/*
 * Exits the space hub after a click sound, first offering the feedback dialog's test when one
 * exists. Either answer, or no dialog, logs an "Out" event, saves game data and settings, stops
 * statistics and stops sensor reading.
 */
using UnityEngine;
using Assets.Scripts.Naurasha;

public class SpaceHubControl : MonoBehaviour
{
	[SerializeField]
	private GameObject VNRDialog;
	[SerializeField]
	private ButtonArrow arrow;

	public void StartExit()
	{
		AudioManager.ClickSound();
		if (SendFeedbackHome.sendFeedbackHome != null)
			SendFeedbackHome.sendFeedbackHome.AskTest(ExitGame, ExitGame);
		else
			ExitGame();
	}

	public void ExitGame()
	{
		EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, "SpaceHub");
		SaveController.Instance.SaveObject();
		SettingsController.Instance.SaveObject();
		Statistics.statistics.Stop();
		SensorsController.ManagedInstance.HardStopReading();
	}
}
