/*
 * Lets the user pick a stored measurement session and returns it through a callback.
 * GetNewLoadedSensor shows the content, stores the callback, initializes the sessions view and
 * requests the session names from DataRepository, and ProcessSessionsList fills the view.
 * ChoseNewMeasurementSession unhighlights the previous choice and highlights the new one. It then
 * passes that choice's data and true to the callback and closes the window. Awake keeps a single
 * Instance in the same way as the live sensor window.
 */
using Assets.Scripts.CL.Database;
using Assets.Scripts.CL.UI;
using System.Collections.Generic;
using UnityEngine;

namespace CL.UI
{
    public class LoadedSensorsListWindow : SensorsListWindow
    {
        [SerializeField] private DataLoadingSessionsView dataLoadingSessionsView;

        private List<SessionEntryData> listOfSessionsEntries = new List<SessionEntryData>();
        private System.Action<LoadedMeasurementInfoData, bool> chosenSensorCallback = (a,b) => { };
        /// <summary>
        /// Item1 tells whether Item2 is a real user choice; until it is true there is no earlier
        /// highlight to clear.
        /// </summary>
        private (bool, LoadedMeasurementInfoGUI) chosenLoadedSensorGUI = (false, new LoadedMeasurementInfoGUI());

        public static LoadedSensorsListWindow Instance { get; private set; }

        protected override void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Debug.LogError("Second instance of LoadedSensorsListWindow!");
                if (!PreloaderContent.outOfAccount)
                {
                    Destroy(gameObject);
                    return;
                }
                else
                    Instance = this;
            }
            base.Awake();
        }

        public void ChoseNewMeasurementSession(LoadedMeasurementInfoGUI newChosenLoadedSensorGUI)
        {
            if (chosenLoadedSensorGUI.Item1)
            {
                chosenLoadedSensorGUI.Item2.SetChosenState(false);
            }

            chosenLoadedSensorGUI = (true, newChosenLoadedSensorGUI);
            chosenLoadedSensorGUI.Item2.SetChosenState(true);

            ExitWithChosenSensor();
        }

        /// <summary>
        /// Reads Item2 without checking Item1, so it is valid only after ChoseNewMeasurementSession
        /// has stored a choice.
        /// </summary>
        protected override void ActivateChoosingCallback()
        {
            chosenSensorCallback(chosenLoadedSensorGUI.Item2.GetData(), true);
        }

        public void GetNewLoadedSensor(System.Action<LoadedMeasurementInfoData, bool> chosenSensorCallback)
        {
            content.SetActive(true);
            this.chosenSensorCallback = chosenSensorCallback;

            dataLoadingSessionsView.Init();

            GetSessions();
        }

        private void GetSessions()
        {
            DataRepository.Instance.GetSessions(ProcessSessionsList);
        }

        private void ProcessSessionsList(List<string> sessions)
        {
            gameObject.SetActive(true);

            if (sessions.Count > 0)
            {
                // Starts at Count − 2 and walks backward, so the last name is never listed. For
                // example, [a, b, c] adds b then a, and a single session gives an empty list.
                for (int i = sessions.Count - 2; i >= 0 ; i--)
                {
                    listOfSessionsEntries.Add(new SessionEntryData(sessions[i]));
                }
            }
            else
            {
                Debug.LogError("No sessions to show");
            }

            dataLoadingSessionsView.DataElements = listOfSessionsEntries;
            // Clearing after the assignment keeps entries from building up across calls.
            listOfSessionsEntries.Clear();
        }
    }
}
