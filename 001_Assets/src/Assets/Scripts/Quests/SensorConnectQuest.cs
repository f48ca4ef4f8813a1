/*
 * Completes once the current sensor is connected, either right away when the check runs or later
 * when the sensors controller reports the actual sensor type turning on. The handler is removed
 * before each subscription and on complete, fail and reset, so one instance holds at most one
 * subscription. Completion returns early while the game is paused and leaves the subscription in
 * place, so a later state change can still complete the quest.
 */
using UnityEngine;

namespace Assets.Scripts.Quests
{
    public class SensorConnectQuest : Quest
    {
        protected override void PreparePriorityQuest()
        {
            Debug.LogError($"PreparePriorityQuest {Data._id} LABEL = {Data.name}type{GetType()}");
           
            Npc.SetIdleDelay(0f);
            Npc.SetNpcQuest(this);
            StartRecordDetails();
            Npc.StartQuest(StartCheckingSensor);
            ExecuteMoveNPCCondition();
        }

        /// <summary>
        /// Runs as the callback given to Npc.StartQuest; when not connected, it puts the NPC into
        /// delayed idle and waits for sensor events.
        /// </summary>
        private void StartCheckingSensor()
        {
            Debug.LogError($"StartCheckingSensor()");
            if (SensorsController.TypedInstance.IsCurrentSensorConnected() && !PauseController.instance.isPaused)
            {
                Debug.LogError($"Instantly Completed SensorConnectQuest");
                CompletePriorityQuest(null);
            }
            else
            {
                UnSubscribe();
                Npc.DelayedIdle();
                SensorsController.Instance.OnSensorStateChanged += OnSensorChangedState;
            }
        }

        /// <summary>
        /// A paused return skips UnSubscribe, so the handler stays attached for the next event.
        /// </summary>
        protected override void CompletePriorityQuest(object result)
        {
            if (PauseController.instance.isPaused)
            {
                return;
            }
            
            Debug.LogError($"Completed SensorConnectQuest");
            UnSubscribe();
            Npc.React(0);
            base.CompletePriorityQuest(null);
        }

        protected override void FailPriorityQuest()
        {
            Debug.LogError($"Failing SensorConnectQuest");
            UnSubscribe();
            base.FailPriorityQuest();
        }

        /// <summary>
        /// The side path checks only the connection here; the pause check happens inside
        /// CompleteQuest.
        /// </summary>
        protected override void PrepareQuest()
        {
            base.PrepareQuest();

            if (SensorsController.TypedInstance.IsCurrentSensorConnected())
            {
                CompleteQuest(null);
            }
            else
            {                
                UnSubscribe();
                SensorsController.Instance.OnSensorStateChanged += OnSensorChangedState;
            }
        }

        protected override void CompleteQuest(object result)
        {
            if (PauseController.instance.isPaused)
            {
                return;
            }
            
            UnSubscribe();
            Npc.React(0);
            base.CompleteQuest(null);
        }

        protected override void FailQuest()
        {
            UnSubscribe();
            base.FailQuest();
        }

        public override void Reset()
        {
            UnSubscribe();
            base.Reset();            
        }

        /// <summary>
        /// Reacts only to the actual sensor type turning on, and always goes through the priority
        /// completion hook.
        /// </summary>
        private void OnSensorChangedState(ISensor sensor, bool state)
        {
            if (sensor.Type == SensorsController.TypedInstance.ActualSensorType && state == true)
            {
                CompletePriorityQuest(null);
            }
        }

        private void UnSubscribe()
        {
            SensorsController.Instance.OnSensorStateChanged -= OnSensorChangedState;
        }
    }
}
