/*
 * Tracks a measurement's start, its stop and the time spent paused, all in Unix milliseconds. Stop
 * stamps the current time. Continue adds the time since that stamp to the running pause total.
 * GetStopTimeMinusPauses subtracts that total from the last stop stamp; for example, stopping at
 * 10000, continuing at 12500 and stopping at 20000 gives 20000 - 2500 = 17500.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL {
    public class MeasurementInWindowInfo {
        public long StartTime { get; private set; }
        private long stopTimeReal;
        /// <summary>
        /// Uses the latest stop stamp, so it is meaningful only after Stop has run.
        /// </summary>
        public long GetStopTimeMinusPauses() {
            return stopTimeReal - StayedInPause.Item2;
        }
        public int Index { get; private set; }
        public bool IsStopped { get; private set; }
        public (bool, long) StayedInPause { get; private set; } = (false, 0);

        public MeasurementInWindowInfo(long startTime, int index, bool isStopped) {
            this.StartTime = startTime;
            this.Index = index;
            this.IsStopped = isStopped;
        }

        /// <summary>
        /// Default state: index -1 and stopped, with no start time.
        /// </summary>
        public MeasurementInWindowInfo() {
            Index = -1;
            IsStopped = true;
        }

        public void Stop() {
            SetStopTime();
            IsStopped = true;
        }

        public void Continue() {
            IsStopped = false;
            // Assumes Stop ran before; stopTimeReal starts at 0.
            var deltaTime = DateTimeOffset.Now.ToUnixTimeMilliseconds() - stopTimeReal;
            var stayedInPauseDomain = StayedInPause.Item2 + deltaTime;
            StayedInPause = (true, stayedInPauseDomain);
        }
        
        private void SetStopTime() {
            stopTimeReal = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }
            
    }
}
