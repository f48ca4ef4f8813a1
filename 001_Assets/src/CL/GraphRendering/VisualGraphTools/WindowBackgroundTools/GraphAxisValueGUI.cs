using Assets.Scripts.CL;
using TMPro;
using UnityEngine;

namespace CL.GraphRendering.VisualGraphTools.WindowBackgroundTools
{
    public class GraphAxisValueGUI : DataHolderGUI<GraphAxisValueData>
    {
        [SerializeField]
        private TextMeshProUGUI text;

        [SerializeField]
        private RectTransform rect;

        [SerializeField]
        private CardToolTipHolder toolTipHolder;

        private void Start()
        {
            toolTipHolder.SetResizeTextStateToHandler(false);
        }

        /// <summary>
        /// Null data hides the label, so pooled labels beyond the data count are switched off.
        /// </summary>
        public override void SetData(GraphAxisValueData data)
        {
            base.SetData(data);

            if (data != null)
            {
                text.text = data.Text;
                if (data.ShouldBeHighlighted)
                {
                    text.color = ColorHelper.HexToColor("#EB1C23");
                }
                else
                {
                    text.color = Color.black;
                }
                rect.anchorMax = data.AnchorValuesMax;
                rect.anchorMin = data.AnchorValuesMin;
                // Multiplies the existing offsets instead of assigning them, so each call scales
                // the previous result again; a coefficient of (1, -1), for example, flips the
                // vertical offset on every call.
                rect.offsetMax *= data.OffsetCoeffs;
                rect.offsetMin *= data.OffsetCoeffs;
                toolTipHolder.SetCardNameToToolTip(data.Text);
                
                ShowModel(true);
            }
            else
            {
                ShowModel(false);
            }
        }
    }
}
