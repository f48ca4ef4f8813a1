/*
 * Fills each session entry GUI in order with its data; entries beyond the data count get null.
 */
namespace Assets.Scripts.CL.UI
{
    using global::CL.UI;

    public class DataLoadingSessionsView : FlexibleSizeDataView<SessionEntryUIData, SessionEntryGUI>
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
