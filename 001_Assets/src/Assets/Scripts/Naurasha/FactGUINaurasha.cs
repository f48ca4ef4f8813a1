/*
 * Specializes the shared fact window. It keeps one instance, replaces it only when
 * PreloaderContent.outOfAccount is set, and resumes mission speed on hide. It also shows a chosen
 * fact looked up by speech tag or DLC id. SpecificFactShow sets magnetFact, and the close callback
 * it passes to Show clears that flag and stops the introduction task.
 */
using UnityEngine;

namespace Assets.Scripts.Naurasha
{
    public class FactGUINaurasha : FactGUI
    {
        /// <summary>
        /// Yields null when the shared base instance is some other FactGUI subclass.
        /// </summary>
        public static new FactGUINaurasha Instance => FactGUI.Instance as FactGUINaurasha;
        private bool magnetFact = false;
        /// <summary>
        /// The first instance registers itself; a later one replaces it only when outOfAccount is
        /// set, otherwise it destroys its own GameObject.
        /// </summary>
        protected override void Awake()
        {
            if (FactGUI.Instance == null)
            {
                FactGUI.Instance = this;
                return;
            }
            if(PreloaderContent.outOfAccount)
                FactGUI.Instance = this;
            else
                Destroy(gameObject);
        }

        public override void Hide(bool fullListen)
        {
            MissionControl.missionControl.SpeedUpOnWithPauseCheck();
            base.Hide(fullListen);
        }
        public void SpecificFactShow(string tag, string dlc, string id)
        {
            magnetFact = true;
            Fact fact;
            // A non-empty tag wins over the DLC id, so the DLC lookup runs only when the tag is
            // null or empty.
            if (!string.IsNullOrEmpty(tag))
                fact = FactsController.Instance.GetFactBySpeech(tag, id);
            else if (!string.IsNullOrEmpty(dlc))
                fact = FactsController.Instance.GetFactBySpeechFromDlc(dlc, id);
            else
                return;

            // A missing fact is logged and nothing is shown or saved; the introduction task is
            // stopped and the magnet flag cleared as closing the fact would do.
            if (fact == null)
            {
                Debug.LogError($"SpecificFactShow: fact is null. Tag {tag}, DLC {dlc}, ID {id}");
                TaskManager.taskManager.IntroductionMode.StopTask();
                magnetFact = false;
                return;
            }

            Show(fact, data =>
            {
                TaskManager.taskManager.IntroductionMode.StopTask();
                magnetFact = false;
            });

            // Saving and marking the card Listened run right after Show is called, not when the
            // fact is closed.
            FactsController.Instance.AddCardToSave(fact);
            FactsController.Instance.ChangeStateCard(fact, CardsState.Listened);
        }

        /// <summary>
        /// While a specific fact is open, this swaps its close callback for an empty one, so
        /// closing skips the task stop and leaves magnetFact set.
        /// </summary>
        public void ChangeCallback() { if (magnetFact) callBackAfterFact = data=>{}; }
    }
}
