namespace Assets.Scripts.Quests
{
    /// <summary>
    /// Collect quest counted by calls to GetMedcit. Each call lowers the remaining count and
    /// refreshes the GUI, and the quest completes through an NPC reaction once the count reaches
    /// zero.
    /// </summary>
    public class MedcitQuest : Quest
    {
        private const string MEDCIT = "Medcit";

        public override int MainCollectCondition()
        {
            // The index of the "Medcit" condition is cached; the lookup repeats while the cached
            // value is negative, including -1 when the condition is absent.
            if (mainCollectCondition < 0) mainCollectCondition = Data.conditions.FindIndex(cond => cond.type == MEDCIT);
            return mainCollectCondition;
        }

        protected override void PreparePriorityQuest()
        {
            base.PreparePriorityQuest();
            SetRemainingQuantity();
            SetCollectGUI();
        }

        public void GetMedcit()
        {
            RemainCollectQuantity--;
            SetCollectGUI();

            if (RemainCollectQuantity <= 0)
            {
                Npc.React(0, () => CompletePriorityQuest(null)); 
            }
        }
    }
}
