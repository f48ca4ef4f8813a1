/*
 * Base for a graph axis UI element: it holds the units label, the axis line's RectTransform and
 * the axis image, and leaves the value labels and the thickness direction to subclasses. A
 * thickness request arrives as a percent and is checked against the allowed range. It is then
 * applied through the subclass's SetThickness and, unless silent, reported to the one callback
 * registered with InitAction.
 */
using System;
using UnityEngine;
using CL.UI;
using TMPro;

namespace Assets.Scripts.CL
{
    public abstract class Axis : MonoBehaviour
    {
        [SerializeField] protected TextMeshProUGUI measurementUnits;
        [SerializeField] protected RectTransform axisTransform;
        [SerializeField] private GraphAxis graphAxisImage;
        protected abstract AxisValues baseAxisValues { get; }

        private const float MIN_THICKNESS = 2f;
        private const float MAX_THICKNESS = 5f;
        
        /// <summary>
        /// Starts as a no-op so it can be invoked without a null check before InitAction runs.
        /// </summary>
        private event Action<float> onAxisThicknessUpdated = _ => {};

        public void InitAction(Action<float> OnAxisThicknessUpdated)
        {
            // Plain assignment, so a second call replaces the earlier handler instead of adding to
            // it.
            onAxisThicknessUpdated = OnAxisThicknessUpdated;
        }

        public void UnsubFromThicknessUpdates()
        {
            onAxisThicknessUpdated = _ => {};
        }
        
        protected float GetThicknessByPercent(float thicknessPercent)
        {
            return GraphBlockLinesThickness.GetThicknessByPercent(MIN_THICKNESS, MAX_THICKNESS, thicknessPercent);
        }
        
        protected abstract void SetThickness(float thicknessPercent);
        
        public void SwitchMeasurementUnits(bool show)
        {
            measurementUnits.gameObject.SetActive(show);
        }
        
        public void TurnOffValueGUIs()
        {
            baseAxisValues.TurnOffValueGUIs();
        }

        public void SetAxisColor(Color color)
        {
            graphAxisImage.SetAxisColor(color);
        }
        
        public void SetThicknessOfAxisLines(float thicknessPercent, bool isSilent)
        {
            // An out-of-range percent is not clamped; it falls back to the 0 percent default
            // below.
            if (GraphBlockLinesThickness.IsInPercentRange(thicknessPercent))
            {
                SetThickness(thicknessPercent);
                // isSilent only suppresses the callback; the thickness is applied either way.
                if (!isSilent)
                {
                    InvokeEventOnAxisThicknessUpdated(thicknessPercent);
                }
            }
            else
            {
                SetDefaultThicknessOfAxisLines(isSilent);
            }
        }

        public void SetDefaultThicknessOfAxisLines(bool isSilent)
        {
            SetThickness(0f);
            if (!isSilent)
            {
                InvokeEventOnAxisThicknessUpdated(0f);
            }
        }

        private void InvokeEventOnAxisThicknessUpdated(float thickness)
        {
            onAxisThicknessUpdated(thickness);
        }
    }
}
