/*
 * Lists a session's measurements and shows a message when it has none.
 */
namespace Assets.Scripts.CL.UI
{
    using global::CL.UI;
    using UnityEngine;

    public class LoadedSessionInfoView : FlexibleSizeDataView<LoadedMeasurementUIData, LoadedMeasurementInfoGUI>
    {
        [SerializeField]
        private GameObject noLoadedSensorMsg;

        public override void SetUpView()
        {
            noLoadedSensorMsg.SetActive(dataElements.Count == 0);

            for (int i = 0; i < ViewElements.Count; i++)
            {
                // Entries beyond the data count get null, which hides them in
                // LoadedMeasurementInfoGUI.
                ViewElements[i].SetData(dataElements.Count > i ? dataElements[i] : null);
            }

        }
    }
}
