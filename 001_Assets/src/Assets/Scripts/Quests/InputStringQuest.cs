using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Quests
{
    /// <summary>
    /// Obtains a player name and finishes the quest with it. If a name is already stored, no dialog
    /// opens. A stored placeholder name is cleared and fails the quest. Any other stored name is
    /// written back and completes the quest with that name as the result. Otherwise the base start
    /// runs, and after a delay an input dialog either completes or fails the quest.
    /// </summary>
    public class InputStringQuest : TalkingQuest
    {
        private const int _failReaction = 1;
        private const float WAIT_BEFORE_INPUT = 1.8f;

        public override void Start()
        {
            string playerName = QuestGUI.Instance.CheckPlayerName();

            // An empty string from CheckPlayerName means no name is stored yet, so the dialog path
            // below runs.
            if (playerName != "")
            {
                // A stored name equal to this fixed placeholder counts as unset: it is cleared and
                // the quest fails.
                if (playerName == "Неизвестный космонавт")
                {
                    QuestGUI.Instance.SetPlayerName("");
                    FailPriorityQuest();
                }
                else
                {
                    QuestGUI.Instance.SetPlayerName(QuestGUI.Instance.Name);
                    CompletePriorityQuest( QuestGUI.Instance.Name);
                }
                return;
            }

            base.Start();
            Npc.StartCoroutine(ShowInputDialog());
        }

        private IEnumerator ShowInputDialog()
        {
            // The dialog opens only after WAIT_BEFORE_INPUT, 1.8 seconds; its confirm callback
            // stores the name and completes, and its cancel callback clears the name and fails.
            yield return new CustomWaitForSeconds(WAIT_BEFORE_INPUT, () =>
            {
                QuestGUI.Instance.AskForInput(Data.name, playerName =>
                    {
                        QuestGUI.Instance.SetPlayerName(playerName);
                        CompletePriorityQuest(playerName);
                    },
                    () =>
                    {
                        QuestGUI.Instance.SetPlayerName("");
                        FailPriorityQuest();
                    });
            });
        }

        protected override int GetReaction(object result)
        {
            // Reaction 0 follows any non-null result, such as an entered name; a null result
            // selects FailReaction, which is 1.
            return  result != null? 0 : FailReaction;
        }

        protected override int FailReaction => _failReaction;
    }
}
