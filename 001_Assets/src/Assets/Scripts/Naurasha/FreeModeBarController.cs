using System;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Naurasha
{
    /// <summary>
    /// The measurement bar of a lab. In free mode it follows the reading; in a task it marks the
    /// measurement and, when a phase or the task stops, plays its stop animation with the measured
    /// value and then hands control back to the task through the callback of the given Params.
    /// </summary>
    public class FreeModeBarController : MonoBehaviour
    {
        public static FreeModeBarController instance;

        [SerializeField] private float stopAnimationTime = 1.5f;

        private Params currentParams;
        private Coroutine stopAnimation;

        public bool IsFreeMode { get; private set; }
        public bool IsMeasuring { get; private set; }
        public int Phase { get; private set; }
        /// <summary>
        /// What the last stop animation shows; null once the bar is reset.
        /// </summary>
        public Params ShownParams { get; private set; }
        public bool IsAnimating => stopAnimation != null;

        protected virtual void Awake()
        {
            instance = this;
        }

        public virtual void FreeModeOn()
        {
            ResetAnimation();
            IsFreeMode = true;
        }

        public virtual void FreeModeOff()
        {
            ResetAnimation();
            IsFreeMode = false;
        }

        public virtual void OnTaskStart()
        {
            StopStopAnimation();
            IsMeasuring = true;
        }

        public virtual void OnPhaseChanged(int phase)
        {
            Phase = phase;
        }

        public virtual void OnFirstPhaseStop(Params parameters)
        {
            PlayStopAnimation(parameters);
        }

        public virtual void OnTaskStop(Params parameters)
        {
            PlayStopAnimation(parameters);
        }

        /// <summary>
        /// The task was broken off: the stop animation ends and its callback is dropped.
        /// </summary>
        public virtual void OnTaskBreak()
        {
            StopStopAnimation();
            ClearCallbacks();
            IsMeasuring = false;
        }

        public void OnTaskBreakWithAnimationReset()
        {
            OnTaskBreak();
            ResetAnimation();
        }

        /// <summary>
        /// A running stop animation jumps to its end, so the task goes on at once.
        /// </summary>
        public virtual void OnTaskSpeedUp()
        {
            if (stopAnimation == null)
                return;
            StopStopAnimation();
            FinishStopAnimation();
        }

        public virtual void ResetAnimation()
        {
            StopStopAnimation();
            ShownParams = null;
            Phase = 0;
            IsMeasuring = false;
        }

        public void ClearCallbacks()
        {
            currentParams = null;
        }

        private void PlayStopAnimation(Params parameters)
        {
            StopStopAnimation();
            IsMeasuring = false;
            currentParams = parameters;
            ShownParams = parameters;
            stopAnimation = StartCoroutine(StopAnimationRoutine());
        }

        private IEnumerator StopAnimationRoutine()
        {
            yield return new CustomWaitForSeconds(stopAnimationTime);
            stopAnimation = null;
            FinishStopAnimation();
        }

        private void FinishStopAnimation()
        {
            var parameters = currentParams;
            currentParams = null;
            parameters?.callback?.Invoke();
        }

        private void StopStopAnimation()
        {
            if (stopAnimation == null)
                return;
            StopCoroutine(stopAnimation);
            stopAnimation = null;
        }

        /// <summary>
        /// What a stop animation shows and whom it calls back when it ends.
        /// </summary>
        public class Params
        {
            public readonly Action callback;
            public readonly SensorType sensorType;
            public readonly double value;
            public readonly double pitch;
            /// <summary>
            /// pH: the reaction is the first cup of the comparison rather than the finished lemonade.
            /// </summary>
            public readonly bool firstCup;

            private Params(Action callback, SensorType sensorType, double value, double pitch, bool firstCup)
            {
                this.callback = callback;
                this.sensorType = sensorType;
                this.value = value;
                this.pitch = pitch;
                this.firstCup = firstCup;
            }

            /// <summary>
            /// Labs whose bar shows no value of its own.
            /// </summary>
            public static Params Callbacck(Action callback) => new Params(callback, SensorType.Undefined, double.NaN, double.NaN, false);

            public static Params Sound(Action callback, double volume) => new Params(callback, SensorType.Sound, volume, double.NaN, false);

            public static Params SoundWithPitch(Action callback, double volume, double pitch) => new Params(callback, SensorType.Sound, volume, pitch, false);

            public static Params Ph(Action callback, bool firstCup) => new Params(callback, SensorType.Ph, double.NaN, double.NaN, firstCup);

            public static Params Power(Action callback, double pressure) => new Params(callback, SensorType.Power, pressure, double.NaN, false);
        }
    }
}
