/*
 * Steps a sensor table back or forward in time while its scrollbar is held, with the step rate set
 * by how far the bar is from center. OnScrollValueChanged sets the tick interval, Update counts it
 * down and steps once per tick, and releasing the pointer resets both timers.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.CL.UI

{
    public class ScrollHandlerValueTable : ScrollHandlerBase
    {
        [SerializeField] private SensorTableFunctionality tableBlock;

        private const float STANDART_TIME_SOURCE = 0.2f;
        private const float STEP_BETWEEN_SCROLL_SPEED = 0.25f;

        private float timeLeft;
        private float tickTime; 

        void Update()
        {
            if (!isHolding)
            {
                return;
            }
            
            // The countdown uses frame time, so the step rate does not depend on frame rate; with
            // tickTime at 0 a step happens on every frame.
            timeLeft -= Time.deltaTime;

            if (timeLeft > 0)
            {
                return;
            }

            timeLeft = tickTime;
            float offset = scrollbar.value - CENTER_OF_SCROLLBAR;

            // A bar above center moves to the past and one below center moves to the future; at
            // exactly 0.5 nothing happens.
            if (offset > 0)
            {
                tableBlock.ToPast(true);
            }
            else if (offset < 0)
            {
                tableBlock.ToFuture(true);
            }
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            Reset();
        }

        /// <summary>
        /// Zeroing tickTime means the next hold steps on every frame until OnScrollValueChanged
        /// sets a new interval.
        /// </summary>
        private void Reset()
        {
            tickTime = 0;
            timeLeft = 0;
        }

        /// <summary>
        /// Only values that are exact multiples of 0.25 update the interval. For example, 1 or 0
        /// gives 0.2 - 0.2 * 0.5 = 0.1 s, 0.75 gives 0.15 s, and 0.5 gives 0.2 s.
        /// </summary>
        public void OnScrollValueChanged(float value)
        {
            if (value % STEP_BETWEEN_SCROLL_SPEED != 0)
            {
                return;
            }
            
            float pointForScrolling = Math.Abs(CENTER_OF_SCROLLBAR - value);
            tickTime = STANDART_TIME_SOURCE - STANDART_TIME_SOURCE * pointForScrolling;
            timeLeft = tickTime;
        }
    }
}
