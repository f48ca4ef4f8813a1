/*
 * Popup that shows the time and each renderer's value at one slice of the graph, used both as the
 * hover display and for pinned displays. The owner wires it with InitDisplay, which stores the
 * close, y-ratio and content-positioning callbacks before running Init. UpdateDataValues then
 * fills the entries from a TimeSliceData, and UpdateDisplayPosition keeps the popup inside the
 * tool zone horizontally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Assets.Scripts.CL.GraphRendering;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class ValueDisplay : GraphDataDisplay
    {
        [SerializeField] private GraphDataDisplayEntryGUI timeValueEntryGUI;
        
        public TimeSliceData Data { get; private set; }
        public float XMaskRatio { get; private set; }
        
        private const string TIME_LABEL = "interface_label_680";

        [SerializeField] private Image finderLine;
        [SerializeField] private Color normalColor;
        [SerializeField] private Color specialPointColor;

        /// <summary>
        /// These defaults do nothing, and getYRatio returns 0, so calls made before InitDisplay
        /// need no null checks.
        /// </summary>
        private Action<ValueDisplay> onClickAction = _ => {};
        private Action<RectTransform, float> updateContentHolderYPosition = (_, _) => {};
        private Func<Vector2, float> getYRatio = _ => 0;

        public void InitDisplay(Action<ValueDisplay> clickAction, RectTransform allowedResizingRect, float xMaskRatio, Func<Vector2, float> getYRatio, Action<RectTransform, float> updateContentHolderYPosition)
        {
            onClickAction = clickAction;
            InitResizersHolder(allowedResizingRect);
            XMaskRatio = xMaskRatio;
            this.getYRatio = getYRatio;
            this.updateContentHolderYPosition = updateContentHolderYPosition;
            Init();
        }

        public override void CalculateRatioAndSetNewContentPosition(Vector2 mousePosition)
        {
            // The vertical ratio for a drag position comes from the owner's callback, which also
            // places the content holder.
            float yRatio = getYRatio(mousePosition);
            updateContentHolderYPosition(GetContentHolderRectTransform(), yRatio);
        }
        
        public override void OnCloseClick()
        {
            onClickAction(this);
        }
        
        public override void Init()
        {
            base.Init();
            timeValueEntryGUI.Init(this);
        }

        public void UpdateDataValues(TimeSliceData data)
        {
            Data = data;
            
            canvasGroup.alpha = 1f;
            string timeLabel = LanguageControl.languagecontrol.GetbyIndex(TIME_LABEL) ?? "";
            string shortValueInSec = FloatShortener.GetShortStringFromFloat(data.TimeInSec, 3) ?? "";
            timeValueEntryGUI.SetData(new GraphDataDisplayEntryData(timeLabel, "с", Color.clear, shortValueInSec, GraphDataDisplayEntryData.ValueType.Label));

            // When the entry count matches, existing entries are updated in place. Any change in
            // the number of renderers rebuilds the whole list through the DataElements setter.
            if (dataElements.Count == data.Values.Length)
            {
                for (int i = 0; i < data.Values.Length; i++)
                {
                    // Each value is read as Value!.Value, so every entry in data.Values is
                    // expected to hold a value here.
                    dataElements[i].UpdateData(RendererToLabel(data.Values[i].Item1), RendererToCaption(data.Values[i].Item1), data.Values[i].Item1.ConnectedColor,  FloatShortener.GetShortStringFromFloat(data.Values[i].Item2.Value!.Value, 3), GraphDataDisplayEntryData.ValueType.Value);
                    viewElements[i].UpdateGUI();
                }
            }
            else
            {
                List<GraphDataDisplayEntryData> dataToView = data.Values
                    .Select(nv => new GraphDataDisplayEntryData(RendererToLabel(nv.Item1), RendererToCaption(nv.Item1), nv.Item1.ConnectedColor,  FloatShortener.GetShortStringFromFloat(nv.Item2.Value!.Value, 3), GraphDataDisplayEntryData.ValueType.Value))
                    .ToList();
                DataElements = dataToView;
            }
        }

        public void UpdateColors()
        {
            // Indexes dataElements and viewElements by Data.Values, so UpdateDataValues must have
            // run with the current Data first.
            for (int i = 0; i < Data.Values.Length; i++)
            {
                dataElements[i].UpdateColor(Data.Values[i].Item1.ConnectedColor);
                viewElements[i].UpdateColorGraph();
            }
        }

        protected override void UpdateTextOffsetsAtViewElements()
        {
            base.UpdateTextOffsetsAtViewElements();
            timeValueEntryGUI.UpdateTextOffsets();
        }

        public void UpdateDisplayPosition(RectTransform toolZoneRect)
        {
            // Keeps the popup within the zone by shifting its parent. With a parent 200 wide the
            // half width is 100, so an anchor at x 40 shifts right by 60. In a zone 800 wide, an
            // anchor at x 750 shifts by 800 - 100 - 750 = -50.
            float crossHalfWidth = parentRectTransform.rect.width * 0.5f;
            if (rectTransform.anchoredPosition.x < crossHalfWidth)
            {
                float shiftX = crossHalfWidth - rectTransform.anchoredPosition.x;
                parentRectTransform.anchoredPosition = new Vector2(shiftX, parentRectTransform.anchoredPosition.y);
            }
            else if (rectTransform.anchoredPosition.x > toolZoneRect.rect.width - crossHalfWidth)
            {
                float shiftX = toolZoneRect.rect.width - crossHalfWidth - rectTransform.anchoredPosition.x;
                parentRectTransform.anchoredPosition = new Vector2(shiftX, parentRectTransform.anchoredPosition.y);
            }
            else
            {
                // Between the two limits, any earlier shift is undone.
                parentRectTransform.anchoredPosition = new Vector2(0, parentRectTransform.anchoredPosition.y);
            }
        }

        public void SetSpecialPointColor()
        {
            // The spawner switches to this color while the hover position has found a special
            // point, and back to normal otherwise.
            finderLine.color = specialPointColor;
        }

        public void SetNormalColor()
        {
            finderLine.color = normalColor;
        }
    }
}
