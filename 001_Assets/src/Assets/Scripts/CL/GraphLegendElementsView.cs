/*
 * Legend list view over LegendElementData records, each holding an id, an editable display name
 * and a renderer color.
 */
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class GraphLegendElementsView : FlexibleSizeDataView<LegendElementData, LegendElementGUI> {

        public void UpdateView() {
            DataElements = dataElements;
        }
    }

    public class LegendElementData {
        public string Id;
        public string Name;
        public Color GraphRendererColor;

        /// <summary>
        /// Color32 converts implicitly to the Color field.
        /// </summary>
        public LegendElementData(Color32 graphRendererColor, string id, string name) {
            GraphRendererColor = graphRendererColor;
            Id = id;
            Name = name;
        }
    }
}
