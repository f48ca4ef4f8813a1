/*
 * Keeps a journal button visible only while more than one quest is running, and fills the journal
 * list from QuestController's running quests, refreshing on each state or stage event.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class QuestJournal : MonoBehaviour
{
	[SerializeField] private QuestJournalView journalView;
	[SerializeField] private Button showQuestJournalBut;
	[SerializeField] private GameObject journalWindow;

	void Start()
	{
		QuestController.Instance.OnStateReady += UpdateQuestJournal;
		QuestController.Instance.OnStageReady += UpdateQuestJournal;
	}

	void OnDisable()
	{
		QuestController.Instance.OnStateReady -= UpdateQuestJournal;
		QuestController.Instance.OnStageReady -= UpdateQuestJournal;
        // Disabling is final: after unsubscribing, the whole object is destroyed.
        Destroy(gameObject);
	}

	private void UpdateQuestJournal()
	{
		if (QuestController.Instance.RunningQuests.Count > 1)
		{
			showQuestJournalBut.gameObject.SetActive(true);
			UpdateJournalView();
		}
		else
		{
			showQuestJournalBut.gameObject.SetActive(false);
		}

		// Each quest update closes an open journal window.
		HideJournal();
	}

	private void UpdateJournalView()
	{
		journalView.DataElements = QuestController.Instance.RunningQuests.Cast<object>().ToList();
	}

	public void ShowJournal()
	{
		UpdateJournalView();
		journalWindow.SetActive(true);
	}

	public void HideJournal()
    {    
        journalWindow.SetActive(false);
	}
}
