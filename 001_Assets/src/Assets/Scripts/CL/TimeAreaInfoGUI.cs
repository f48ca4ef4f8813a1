/*
 * Displays one TimeAreaInfoData row. SetData stores the data through the base class, then fills
 * the texts and shows the element, or hides it when given null. Every number is shortened by
 * FloatShortener with 3 as its second argument. The tooltip card name joins the label and caption
 * with a comma.
 */
using UnityEngine;

namespace Assets.Scripts.CL {
    public class TimeAreaInfoGUI: DataHolderGUI<TimeAreaInfoData> {
        [SerializeField] private CardToolTipHolder labelToolTip;
        [SerializeField]private UnityEngine.UI.Image toolTipGraphColor;
        [SerializeField]private TMPro.TMP_Text label;
        [SerializeField]private TMPro.TMP_Text leftBorder;
        [SerializeField]private TMPro.TMP_Text rightBorder;
        [SerializeField]private TMPro.TMP_Text min;
        [SerializeField]private TMPro.TMP_Text average;
        [SerializeField]private TMPro.TMP_Text max;
        [SerializeField]private TMPro.TMP_Text integral;

        public override void SetData(TimeAreaInfoData newData) {
            base.SetData(newData);

            // On null the element is only hidden, and the texts keep whatever they showed before.
            if (newData != null) {
                UpdateGUI();
                ShowModel(true);
            } else {
                ShowModel(false);
            }
        }

        private void UpdateGUI() {
            label.text = data.Caption;
            toolTipGraphColor.color = data.RendererColor;
            string cardName = data.Label + ", " + data.Caption;
            labelToolTip.SetCardNameToToolTip(cardName);
            leftBorder.text = FloatShortener.GetShortStringFromFloat(data.LeftBorder, 3);
            rightBorder.text = FloatShortener.GetShortStringFromFloat(data.RightBorder, 3);
            min.text = FloatShortener.GetShortStringFromFloat(data.Min, 3);
            average.text = FloatShortener.GetShortStringFromFloat(data.Average, 3);
            max.text = FloatShortener.GetShortStringFromFloat(data.Max, 3);
            integral.text = FloatShortener.GetShortStringFromFloat(data.Integral, 3);
        }
    }
}
