/*
 * Fills each label element with the data at the same index and passes null to elements beyond the
 * data, which hides them. UpdateView feeds the current list back through the DataElements
 * property.
 */
using Assets.Scripts.CL.UI;

namespace CL.GraphRendering.VisualGraphTools.WindowBackgroundTools
{
    public class GraphAxisValuesView : FlexibleSizeDataView<GraphAxisValueData, GraphAxisValueGUI>
    {
        public override void SetUpView()
        {
            for (int i = 0; i < ViewElements.Count; i++)
            {
                ViewElements[i].SetData(dataElements.Count > i ? dataElements[i] : null);
            }
        }

        public void UpdateView()
        {
            DataElements = dataElements;
        }
    }
}
