/*
 * Gets a player name once. A name that is already known resolves the quest at once. Otherwise,
 * after a delay, an input dialog completes the quest with the typed text or fails it on cancel.
 */
using System.Collections;

public class InputStringQuest : TalkingQuest
{
    private const int _failReaction = 1;
    
    private const float WAIT_BEFORE_INPUT = 1.8f;

    public override void Start()
    {
        var playerName = QuestGUI.Instance.CheckPlayerName();
        
        // A non-empty name means input already happened. The one fixed name tested below resets
        // the name and fails the quest; any other name is set again and becomes the result.
        if (playerName != "")
        {
            if (playerName == "Неизвестный космонавт")
            {
                QuestGUI.Instance.SetPlayerName();
                FailPriorityQuest();
            }
            else
            {
                QuestGUI.Instance.SetPlayerName(QuestGUI.Instance.Name);
                CompletePriorityQuest(QuestGUI.Instance.Name);
            }
            
            return;
        }
        
        base.Start();
        Npc.StartCoroutine(ShowInputDialog());
    }

    private IEnumerator ShowInputDialog()
    {
        // The wait runs on the NPC's coroutine, so the dialog opens 1.8 seconds after the base
        // start.
        yield return new CustomWaitForSeconds(WAIT_BEFORE_INPUT, () =>
            QuestGUI.Instance.AskForInput(Data.name, res =>
            {
                QuestGUI.Instance.SetPlayerName(res);
                CompletePriorityQuest(res);
            }, () =>
            {
                QuestGUI.Instance.SetPlayerName();
                FailPriorityQuest();
            })
        );
    }

    protected override int GetReaction(object result)
    {
        // A null result maps to reaction 1, and any name maps to reaction 0.
        return result == null ? 1 : 0;
    }

    protected override int FailReaction => 1;
}
