/*
 * A panel that stores the value slices for its height and turns them into label and value rows.
 * While it is dragged, it repositions its content holder through callbacks given at
 * initialisation. Closing it hands the panel to the click callback, which decides whether to
 * remove it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class TimeDisplay : GraphDataDisplay
    {
        [SerializeField] 
        private DraggerByButton draggerByButton;

        private List<GraphDataDisplayEntryData> listToSet = new List<GraphDataDisplayEntryData>();

        /// <summary>
        /// Callbacks default to no-ops, so calls made before InitDisplay do nothing instead of
        /// throwing.
        /// </summary>
        private Action<TimeDisplay> onClickAction = (TimeDisplay a) => { };

        public List<ValueSliceData> Data { get; private set; }
        public float YMaskRatio { get; private set; }
        public float XMaskRatio { get; private set; }

        private Action<RectTransform, float, float> updateContentHolderXPosition = (RectTransform a, float b, float c) => { };
        private Func<Vector2, float> getXRatio = (Vector2 a) => { return 0f; };

        public void InitDisplay(Action<TimeDisplay> clickAction, float xMaskRatio, float yMaskRatio, RectTransform allowedResizingRect, Func<Vector2, float> getXRatio, Action<RectTransform, float, float> updateContentHolderXPosition)
        {
            onClickAction = clickAction;
            XMaskRatio = xMaskRatio;
            YMaskRatio = yMaskRatio;

            InitResizersHolder(allowedResizingRect);

            this.getXRatio = getXRatio;
            this.updateContentHolderXPosition = updateContentHolderXPosition;

            Init();
        }

        /// <summary>
        /// Recomputes XMaskRatio from the pointer through the getXRatio callback, then passes it
        /// with the dragger's X offset to the callback that positions the content holder.
        /// </summary>
        public override void CalculateRatioAndSetNewContentPosition(Vector2 mousePosition)
        {
            XMaskRatio = getXRatio.Invoke(mousePosition);

            var positionOffset = draggerByButton.GetOffsetX();           

            updateContentHolderXPosition.Invoke(GetContentHolderRectTransform(), XMaskRatio, positionOffset);
        }

        public override void OnCloseClick()
        {
            onClickAction.Invoke(this);
        }

        /// <summary>
        /// listToSet is a single reused list that is cleared and refilled; it is assigned to
        /// DataElements whether or not data is empty.
        /// </summary>
        public void UpdateDataValues(List<ValueSliceData> data)
        {
            this.Data = data;

            listToSet.Clear();

            if(data.Count == 0)
            {
                DataElements = listToSet;
            }
            else
            {
                PrepareDataForGUI();
            }

            DataElements = listToSet;
        }

        /// <summary>
        /// Each slice's label row is inserted at the front, so labels appear in reverse slice order
        /// ahead of all value rows. Its times, then its range starts and ends (suffixed S and E),
        /// are appended. Example: slices A (time t1) and B (time t2) give B label, A label, A t1, B
        /// t2.
        /// </summary>
        private void PrepareDataForGUI()
        {
            foreach (var ele in Data)
            {
                listToSet.Insert(0, new GraphDataDisplayEntryData(ele.GetSensorString(), ele.GetSensorCaption(), ele.GetSensorRendererColor(), FloatShortener.GetShortStringFromFloat(ele.FixedValue, 2), GraphDataDisplayEntryData.ValueType.Label));

                foreach (var time in ele.Times)
                {
                    listToSet.Add(new GraphDataDisplayEntryData(RendererToLabel(ele.GraphRenderer), ele.GetSensorCaption(), ele.GetSensorRendererColor(), FloatShortener.GetShortStringFromFloat(time, 3), GraphDataDisplayEntryData.ValueType.Value));
                }

                foreach (var timeRange in ele.TimeRanges)
                {
                    listToSet.Add(new GraphDataDisplayEntryData(RendererToLabel(ele.GraphRenderer) + "S", ele.GetSensorCaption(), ele.GetSensorRendererColor(), FloatShortener.GetShortStringFromFloat(timeRange.Item1, 2), GraphDataDisplayEntryData.ValueType.ValueRange));
                    listToSet.Add(new GraphDataDisplayEntryData(RendererToLabel(ele.GraphRenderer) + "E", ele.GetSensorCaption(), ele.GetSensorRendererColor(), FloatShortener.GetShortStringFromFloat(timeRange.Item2, 3), GraphDataDisplayEntryData.ValueType.ValueRange));
                }
            }
        }
    }
}
