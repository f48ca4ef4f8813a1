using System;
using System.Globalization;
using UnityEngine;


namespace Assets.Scripts.Quests
{
    /// <summary>
    /// Completes when the active sensor reports a magnitude inside [min, max], with the bounds read
    /// from MinValue and MaxValue conditions. Start loads the bounds before the base start runs.
    /// Priority prepare starts the NPC speech, and when the speech ends the current reading is
    /// checked once. If that reading is out of range, the quest subscribes to sensor updates and
    /// completes on the first valid one. Fail and Reset unsubscribe so the handler does not outlive
    /// the quest.
    /// </summary>
    public class MeasureQuest : Quest
    {
        protected float min;
        protected float max;
        private const string MAX_VALUE = "MaxValue";
        private const string MIN_VALUE = "MinValue";

        protected override void PreparePriorityQuest()
        {
            Npc.SetIdleDelay(0);
            Npc.SetNpcQuest(this);
            StartRecordDetails();
            Npc.StartQuest(AfterQuestSpeech);
            ExecuteMoveNPCCondition();
        }

        public override void Start()
        {
            InitBorders();
            base.Start();
        }

        private bool CheckCurrentValue()
        {
            return IsValidValue(SensorsController.TypedInstance.CurrentSensor.CurrentValue);
        }

        private bool IsValidValue(double value)
        {
            var currentValue = Convert.ToSingle(value);
            // Only the absolute value is compared, so with min 2 and max 5 a reading of -3 passes,
            // since 2 <= 3 <= 5.
            return min <= Mathf.Abs(currentValue) && Mathf.Abs(currentValue) <= max;
        }

        private void OnValueUpdated(SensorOutputData sensorOutputData)
        {
            if (IsValidValue(sensorOutputData.CurrentValue))
            {
                // Unsubscribing first keeps later readings from triggering a second completion
                // while the NPC reaction plays.
                UnSubscribe();
                // All NPCs are silenced before this NPC reacts and completes the quest.
                QuestController.ShutUpEveryoneNPC();
                Npc.React(0, () => CompletePriorityQuest(null));
            }
        }

        private void UnSubscribe()
        {
            SensorsController.Instance.OnSensorValueUpdated -= OnValueUpdated;
        }

        private void AfterQuestSpeech()
        {
            if (CheckCurrentValue())
            {
                Npc.React(0, () => CompletePriorityQuest(null));
            }
            else
            {
                // Removing the handler before adding it prevents a double subscription if this
                // path runs again.
                UnSubscribe();
                Npc.DelayedIdle();
                SensorsController.Instance.OnSensorValueUpdated += OnValueUpdated;
            }
        }

        protected override void FailPriorityQuest()
        {
            UnSubscribe();
            base.FailPriorityQuest();
        }

        public override void Reset()
        {
            UnSubscribe();
            base.Reset();
        }

        private void InitBorders()
        {
            // В случае, когда нет границ задания мы задаем их по умолчанию.
            min = float.MinValue;
            // With min at float.MinValue the lower check always holds, because Mathf.Abs never
            // returns a negative value.
            max = float.MaxValue;

            foreach (var condition in Data.conditions)
            {
                switch (condition.type)
                {
                    case MIN_VALUE:
                        // The invariant culture makes "1.5" parse the same on every device locale;
                        // if a type appears twice, the later condition wins.
                        min = float.Parse(condition.item, CultureInfo.InvariantCulture);
                        break;
                    case MAX_VALUE:
                        max = float.Parse(condition.item, CultureInfo.InvariantCulture);
                        break;
                }
            }
        }
    }
}
