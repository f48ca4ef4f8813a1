/*
 * Pairs rows with data by index. Any row beyond the data count gets null and is hidden.
 */
namespace Assets.Scripts.CL
{
    public class SensorListView : FlexibleSizeDataView<SensorListEntryData, SensorListEntryGUI>
    {
        public override void SetUpView()
        {
            for (int i = 0; i < ViewElements.Count; i++)
            {
                ViewElements[i].SetData(dataElements.Count > i ? dataElements[i] : null);
            }
        }
    }
}
