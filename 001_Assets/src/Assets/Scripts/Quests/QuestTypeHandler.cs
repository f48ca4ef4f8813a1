/*
 * Binds Prepare, Complete and Fail at runtime to either the main (priority) or the side set of
 * abstract hooks. The preparation state guards Prepare: calling it again in the same role does
 * nothing, while switching role prepares again through the other hook.
 */
using System;

namespace Assets.Scripts.Quests
{
    public abstract class QuestTypeHandler
    {
        /// <summary>
        /// These are null until SetPriorityDependentFunctions runs; calling Prepare, Complete or
        /// Fail before then throws.
        /// </summary>
        protected Action PrepareFunction { get; private set; }
        protected Action<object> CompleteFunction { get; private set; }
        protected Action FailFunction { get; private set; }

        public void Prepare()
        {
            PrepareFunction();
        }
        public void Complete(object result = null)
        {
            CompleteFunction(result);
        }
        public void Fail()
        {
            FailFunction();
        }

        /// <summary>
        /// Can be called again to change role; the stored preparation state is kept, so a quest
        /// prepared as Main and rebound to side runs PrepareQuest on its next Prepare.
        /// </summary>
        public void SetPriorityDependentFunctions(bool mainQuest)
        {
            if (mainQuest)
            {
                PrepareFunction = () =>
                {
                    if (typeQuestPreparation == TypeQuestPreparation.Main)
                        return;
                    typeQuestPreparation = TypeQuestPreparation.Main;
                    PreparePriorityQuest();
                };
                CompleteFunction = CompletePriorityQuest;
                FailFunction = FailPriorityQuest;
            }
            else
            {
                PrepareFunction = () =>
                {
                    if (typeQuestPreparation == TypeQuestPreparation.Side)
                        return;
                    typeQuestPreparation = TypeQuestPreparation.Side;
                    PrepareQuest();
                };
                CompleteFunction = CompleteQuest;
                FailFunction = FailQuest;
            }
        }

        enum TypeQuestPreparation
        {
            NotPrepared,
            Side,
            Main,
        }
        /// <summary>
        /// E.g. calling Prepare twice as main runs PreparePriorityQuest only once.
        /// </summary>
        TypeQuestPreparation typeQuestPreparation = TypeQuestPreparation.NotPrepared;

        protected abstract void PreparePriorityQuest();
        protected abstract void CompletePriorityQuest(object result);
        protected abstract void FailPriorityQuest();

        protected abstract void PrepareQuest();
        protected abstract void CompleteQuest(object result);
        protected abstract void FailQuest();
    }
}
