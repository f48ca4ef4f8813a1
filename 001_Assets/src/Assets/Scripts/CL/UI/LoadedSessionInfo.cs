/*
 * Shows the measurements of one stored session and can delete it. Init wraps each measurement's
 * metadata with the linked session entry's chosen-measurement callback and hands the list to the
 * view. DeleteSession asks the repository to delete the session and, on success, removes the
 * linked entry and hides this panel.
 */
namespace Assets.Scripts.CL.UI
{
    using System.Collections.Generic;
    using Assets.Scripts.CL.Database;
    using global::CL.UI;
    using UnityEngine;

    public class LoadedSessionInfo : MonoBehaviour
    {
        [SerializeField]
        private LoadedSessionInfoView sessionInfoView;

        private GameObject linkedSessionEntry;

        private string sessionID;

        private List<LoadedMeasurementUIData> listOfMeasurementsData = new List<LoadedMeasurementUIData>();

        private void Awake()
        {
            sessionInfoView.Init();
        }

        public void Init(string session, List<MeasurementMetadata> measurements, SessionEntryGUI linkedSessionEntry)
        {
            sessionID = session;
            // Only the entry's GameObject is kept, so it can be destroyed after a successful
            // delete.
            this.linkedSessionEntry = linkedSessionEntry.gameObject;

            foreach (var measurement in measurements)
            {
                listOfMeasurementsData.Add(new LoadedMeasurementUIData(
                    new LoadedMeasurementInfoData(measurement, session),
                    linkedSessionEntry.GetData().OnLoadedMeasurementChosen
                ));
            }
            sessionInfoView.DataElements = listOfMeasurementsData;
            listOfMeasurementsData.Clear();
        }

        public void DeleteSession()
        {
            DataRepository.Instance.DeleteSession(sessionID, OnRemovalFinished);
        }

        private void OnRemovalFinished(bool success)
        {
            if (success)
            {
                Debug.LogError($"removed session {sessionID}");
                Destroy(linkedSessionEntry);
                gameObject.SetActive(false);
            }
            else
            {
                // On failure the entry and the panel stay as they are.
                Debug.LogError($"falied to remove session {sessionID}");
            }
        }
    }
}
