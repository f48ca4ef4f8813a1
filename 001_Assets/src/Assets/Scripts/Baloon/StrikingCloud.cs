/*
 * Makes a black cloud blow repeatedly. If period is positive when Start runs, Strike blows and
 * reschedules itself every period seconds, and disabling the component cancels the cycle.
 */
using UnityEngine;

namespace Assets.Scripts.Baloon
{
    public class StrikingCloud : BlackCloud
    {
        [SerializeField]
        private AudioSource strikingSource;
        public float period;

        private void Strike()
        {
            Blow();
            Invoke(nameof(Strike), period);
        }

        private void OnDisable()
        {
            CancelInvoke();
        }

        protected override void Start()
        {
            base.Start();

            if (period > 0)
                Strike();
        }
    }
}
