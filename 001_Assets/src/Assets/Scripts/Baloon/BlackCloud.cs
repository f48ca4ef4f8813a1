/*
 * A storm cloud that, whenever its push distance is read, fires the "Blow" animator trigger and
 * turns its lightning on. It then schedules the lightning to turn off 1.25 seconds later through
 * Invoke. LateUpdate calls the inherited MakeVisible every frame.
 */
using UnityEngine;

namespace Assets.Scripts.Baloon
{
    public class BlackCloud : EnemyCloud
    {
        [SerializeField] private Lightning lightning = default;
        private static readonly int Blow1 = Animator.StringToHash("Blow");

        private const float LightningStrikesStop = 1.25f;

        /// <summary>
        /// Reading this property has side effects: each read replays the blow animation and
        /// restarts the lightning on/off cycle.
        /// </summary>
        public override float PushDistance
        {
            get
            {
                Blow();
                return pushDistance;
            }
        }

        protected virtual void LateUpdate()
        {
            MakeVisible();
        }

        protected void Blow()
        {
            animator.SetTrigger(Blow1);
            LightningStrikes();
            Invoke(nameof(LightningStops), LightningStrikesStop);
        }

        public void LightningStrikes()
        {
            LightningStrikes(true);
        }

        public void LightningStops()
        {
            LightningStrikes(false);
        }

        public void LightningStrikes(bool isOn)
        {
            if (lightning == null)
            {
                return;
            }

            lightning.gameObject.SetActive(isOn);
        }
    }
}
