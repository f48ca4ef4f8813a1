/*
 * Abstract base for axis-value components. It holds the values view and RectTransform that
 * subclasses share and resets the view's data list on Awake.
 */
using System.Collections.Generic;
using CL.GraphRendering.VisualGraphTools.WindowBackgroundTools;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public abstract class AxisValues : MonoBehaviour
    {
        [SerializeField] protected GraphAxisValuesView graphAxisValuesView;
        [SerializeField] protected RectTransform rect;
        protected const float HALF = 0.5f;
        
        /// <summary>
        /// Takes the longer side of the rect. A 300x40 rect gives 300, so one property serves both
        /// horizontal and vertical axes.
        /// </summary>
        protected float lengthOfAxis => rect.rect.width > rect.rect.height ? rect.rect.width : rect.rect.height;
        
        private void Awake()
        {
            graphAxisValuesView.DataElements = new List<GraphAxisValueData>();
        }
        
        public void TurnOffValueGUIs()
        {
            graphAxisValuesView.TurnOffAllGUIs();
        }
    }
}
