/*
 * One row of the quest journal. It binds a running quest container and shows its localized name,
 * collect progress, item picture and priority state, with a button that makes the quest the
 * high-priority one.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestJournalGUI : DataBinded
{
	[SerializeField] private Text questName;
	[SerializeField] private Text howMuchCollect;
	[SerializeField] private ResourceSVGImage item;
	[SerializeField] private GameObject collectGUI;
	[SerializeField] private GameObject priorityQuestMarker;
	[SerializeField] private Button changePriorityQuest;

	private const string SLASH = "/";

	private QuestController.RunningQuestContainer quest;

	public override void SetData(object data)
	{
		// Anything that is not a RunningQuestContainer becomes null; the base still receives it,
		// and the row's widgets are left as they were.
		quest = data as QuestController.RunningQuestContainer;
		base.SetData(quest);
		if (quest == null)
		{
			return;
		}
		SetQuestName();
		SetCollectQuantity();
		SetPriorityObjs();
		SetQuestItemObjs();
	}

	private void SetQuestName()
	{
		questName.text = LanguageControl.languagecontrol.GetbyIndex(quest.Quest.Data.name);
	}

	private void SetCollectQuantity()
	{
		int quantity = quest.Quest.RemainCollectQuantity;
		int remainCollectIndex = quest.Quest.MainCollectCondition();
		// A -1 from either value means there is no collect goal, so the text is cleared. With a
		// total of 10 and 3 remaining, the text reads "7/10".
		if (quantity > -1 && remainCollectIndex > -1)
		{
			int allCollectCondition = quest.Quest.Data.conditions[quest.Quest.MainCollectCondition()].quantity;
			howMuchCollect.text = (allCollectCondition - quantity) + SLASH + allCollectCondition;
		}
		else
		{
			howMuchCollect.text = "";
		}
	}

	private void SetPriorityObjs()
	{
		if (quest.HighPriority)
		{
			priorityQuestMarker.SetActive(true);
			changePriorityQuest.gameObject.SetActive(false);
		}
		else
		{
			priorityQuestMarker.SetActive(false);
			changePriorityQuest.gameObject.SetActive(true);
		}
	}

	private void SetQuestItemObjs()
	{
		string path = quest.Quest.GetCollectItemPath();
		item.SetImage(path);
		collectGUI.SetActive(!string.IsNullOrEmpty(path));
	}

	public void ChangePriorityQuest()
	{
		// NPCs are silenced before the priority switch.
		QuestController.ShutUpEveryoneNPC();
		QuestController.Instance.ChangePriorityQuest(quest.Quest.Id);
	}
}
