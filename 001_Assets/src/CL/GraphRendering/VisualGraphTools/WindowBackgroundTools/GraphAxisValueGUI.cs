/*
 * Displays one axis label from GraphAxisValueData. It sets the text, colours it red when
 * highlighted and black otherwise, places the rect by the given anchors and scaled offsets, and
 * puts the text into the tooltip. Null data hides the label.
 */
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

        private Vector2 baseOffsetMax;
        private Vector2 baseOffsetMin;
        private bool baseOffsetsStored;

        private void Start()
        {
            toolTipHolder.SetResizeTextStateToHandler(false);
        }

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
                // Scales the label's original offsets, so repeated calls give the same result.
                if (!baseOffsetsStored)
                {
                    baseOffsetMax = rect.offsetMax;
                    baseOffsetMin = rect.offsetMin;
                    baseOffsetsStored = true;
                }
                // Scaling is per component: a base offsetMax of (10, 6) with coefficients (1, 0.5)
                // gives (10, 3).
                rect.offsetMax = baseOffsetMax * data.OffsetCoeffs;
                rect.offsetMin = baseOffsetMin * data.OffsetCoeffs;
                toolTipHolder.SetCardNameToToolTip(data.Text);
                
                ShowModel(true);
            }
            else
            {
                // With null data the label is only hidden, so it keeps its previous text, colour
                // and layout.
                ShowModel(false);
            }
        }
    }
}
