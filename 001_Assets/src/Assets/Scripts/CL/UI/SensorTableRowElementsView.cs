/*
 * Shows a row's cells by pairing view elements with data entries by index; view elements past the
 * data count get null and are hidden. Add only appends to the list; UpdateData then reassigns it
 * through DataElements.
 */
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class SensorTableRowElementsView : FlexibleSizeDataView<SensorRowElementData, SensorRowElementGUI>
    {
        public override void SetUpView()
        {
            for (int i = 0; i < ViewElements.Count; i++)
            {
                ViewElements[i].SetData((dataElements.Count > i) ? (dataElements[i]) : null);
            }
        }

        public void Add(SensorRowElementData data)
        {
            dataElements.Add(data);
        }

        public void UpdateData()
        {
            DataElements = dataElements;
        }
        
        public float GetWidthOfTableElement()
        {
            // Takes the first cell's width, so the row needs at least one view element.
            return ViewElements[0].rectTransform.rect.width;
        }
    }
}
