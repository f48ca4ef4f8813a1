/*
 * Tracks the fixed time displays created on click, so they can be refreshed, placed again after a
 * resize, counted and destroyed together.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class TimeDisplayTool : TimeDisplaySpawner
    {
        private List<TimeDisplay> fixedTimeDisplays = new List<TimeDisplay>();

        protected override void OnClickedWithinZone(float xMaskRatio, float yMaskRatio)
        {
            (bool result, TimeDisplay timeDisplay) = TryCreateFixedTimeDisplay(xMaskRatio, yMaskRatio);

            if(result == true)
            {
                fixedTimeDisplays.Add(timeDisplay);
            }
        }

        /// <summary>
        /// Removes the display from the list before destroying it, so later updates and counts skip
        /// it.
        /// </summary>
        protected override void TryRemoveFixedDisplay(TimeDisplay display)
        {
            fixedTimeDisplays.Remove(display);
            base.TryRemoveFixedDisplay(display);
        }

        public override void UpdateTool()
        {
            UpdateDisplays(fixedTimeDisplays);
        }

        /// <summary>
        /// Applies each display's stored ratios again using the tool zone's current cached sizes.
        /// </summary>
        public override void ResetPositions()
        {
            foreach (var timeDisplay in fixedTimeDisplays)
            {
                toolZone.SetTimeDisplayOffsets(timeDisplay.GetRectTransform(), timeDisplay.YMaskRatio);
                toolZone.SetTimeDisplayContentHolderOffsetsWhileShowing(timeDisplay.GetContentHolderRectTransform(), timeDisplay.XMaskRatio);
            }
        }

        public override void DestroyAllDisplays()
        {
            foreach (var display in fixedTimeDisplays)
            {
                Destroy(display.gameObject);
            }

            fixedTimeDisplays.Clear();
        }

        public override int GetSpawnedToolsCount()
        {
            return fixedTimeDisplays.Count;
        }
    }
}
