/*
 * Abstract base for axis-label components: it holds the view whose label list derived classes
 * fill, gives that view an empty list on Awake, and lets callers blank every existing label text
 * before writing new values.
 */
using System.Collections.Generic;
using UnityEngine;
using CL.GraphRendering.VisualGraphTools.WindowBackgroundTools;

namespace CL.UI {


    public abstract class AxisValues : MonoBehaviour {

        [SerializeField] protected GraphAxisValuesView graphAxisValuesView = default;
        [SerializeField] protected RectTransform rect;

        protected const float HALF = 0.5f;
        protected float lengthOfAxis {
            get {
                // Returns the longer side of the rect, so the same property serves both horizontal
                // and vertical axes.
                return rect.rect.width > rect.rect.height ? rect.rect.width : rect.rect.height;
            }
        }

        void Awake() {
            graphAxisValuesView.DataElements = new List<GraphAxisValueData>();
        }

        ///<summary> Использовать перед любым обновлением текстов сетки, чтобы убрать устаревшие значения осей </summary>
        public void ResetTexts() {
            foreach(GraphAxisValueData value in graphAxisValuesView.DataElements) {
                value.Text = "";
            }
        }
    }
}
