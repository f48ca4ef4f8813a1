/*
 * Extends the striking-cloud config with an optional movement part: in "period,movement", the
 * first field sets the base period and the second goes to HorizontalMovement.
 */
using UnityEngine;

namespace Assets.Scripts.Baloon
{
    public class StrikingMovingCloudAdapter : StrikingCloudAdapter, IMovable
    {
        [SerializeField]
        protected HorizontalMovement _movement;
        private const char COFIG_DIVIDER = ',';

        public override void Configure(string config)
        {
            var args = config.Split(COFIG_DIVIDER);
            base.Configure(args[0]);
            // A config without a comma sets only the period, and anything after a second comma is
            // ignored.
            if (args.Length < 2) return;

            _movement.Configure(args[1]);
        }

        public void AfterMove()
        {
            _movement.Init();
        }

        public override void Reset()
        {
            _movement.Reset();
        }
    }
}
