/*
 * Measurement library window. Opening it logs an event, shows the content, stores a callback and
 * asks DataRepository for the saved sessions, whose names come back and are shown as entries.
 * Picking an entry marks it as chosen, closes the library and awaits the callback with that
 * entry's data. By default the callback starts demo mode with the loaded measurement. Import adds
 * a CSV file to the repository and reloads the session list.
 */
using Assets.Scripts.CL.Database;
using Assets.Scripts.CL.UI;
using CL.UI;
using CL.UI.Account;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class LoadedSensorsListWindow : MonoBehaviour
    {
        [SerializeField]
        private DataLoadingSessionsView dataLoadingSessionsView;
        [SerializeField]
        protected GameObject content;
        [SerializeField]
        private Button exitButton;

        private Func<LoadedMeasurementUIData, Task> chosenMeasurementCallback;
        private List<SessionEntryUIData> listOfSessionsEntries = new List<SessionEntryUIData>();
        /// <summary>
        /// The false flag means no entry has been chosen yet, so the placeholder GUI is never
        /// unmarked.
        /// </summary>
        private (bool, LoadedMeasurementInfoGUI) chosenLoadedSensorGUI = (false, new LoadedMeasurementInfoGUI());

        private const string CHOOSE_FILE_ERROR_LABEL = "newcl_label_1472";
        private const string CANT_OPEN_FILE_LABEL = "newcl_label_1473";
        private const string EVENT_LOCATION = "LoadedSensorsListWindow";

        public static LoadedSensorsListWindow Instance { get; private set; }

        private void Awake() {
            // SingletonHelper decides whether this object becomes Instance.
            SingletonHelper.TrySetInstance(Instance, this, (newInstance) => Instance = newInstance);
        }

        public void Exit() {
            SendEvent(UserEventType.EventType.Out, "Close measurement library by button");
            content.SetActive(false);
        }

        public void OpenWindow() {
            // By default, a chosen measurement starts a demonstration with it.
            OpenWindowAndSetCallbackOnChoosingMeasurement((LoadedMeasurementUIData uiData) => { 
                return StartDemonstrationWithLoadedMeasurement(uiData.LoadedMeasurementInfoData); 
            });
        }

        public void OpenWindowAndSetCallbackOnChoosingMeasurement(Func<LoadedMeasurementUIData, Task> chosenMeasurementCallback) {
            SendEvent(UserEventType.EventType.In, "Open measurement library");
            content.SetActive(true);
            // Only the latest callback is kept, and it is stored before the session list is
            // requested.
            this.chosenMeasurementCallback = chosenMeasurementCallback;
            dataLoadingSessionsView.Init();
            GetSessions();
        }

        private void SendEvent(UserEventType.EventType eventType, string details)
        {
            EventProcessor.Instance.AddEvent(eventType, EVENT_LOCATION, new EventDetails(details));
        }

        private async Task ChoseNewMeasurementSession(LoadedMeasurementInfoGUI newChosenLoadedSensorGUI) {
            // The previous choice is unmarked before the new one is marked, so at most one entry
            // shows as chosen.
            if (chosenLoadedSensorGUI.Item1) {
                chosenLoadedSensorGUI.Item2.SetChosenState(false);
            }
            chosenLoadedSensorGUI = (true, newChosenLoadedSensorGUI);
            chosenLoadedSensorGUI.Item2.SetChosenState(true);
            SendEvent(UserEventType.EventType.СhooseMeasurementSession, "Choose measurement session for " + chosenLoadedSensorGUI.Item2.name);
            await ExitWithChosenSensor();
        }

        protected async Task ExitWithChosenSensor() {
            SendEvent(UserEventType.EventType.Out, "Close measurement library with chosen sensor");
            // The content stays visible until the callback completes, and stays open if the
            // callback throws.
            await chosenMeasurementCallback(chosenLoadedSensorGUI.Item2.GetData());
            content.SetActive(false);
        }

        public void Import()
        {
            FileExplorerManager.Instance.ChooseFileInDefaultDir((string path, bool success) =>
            {
                // A failed file choice shows a red message for 3 seconds and imports nothing.
                if (!success)
                {
                    Debug.LogError("Ошибка выбора файла");
                    LoadingProgress.instance.RedProgramMessageShow(CHOOSE_FILE_ERROR_LABEL, null, 3f, true);
                    return;
                }
                // Only an IOException is caught and reported; a successful import reloads the
                // sessions.
                try
                {
                    DataRepository.Instance.ImportCSV(path);
                    GetSessions();
                }
                catch(System.IO.IOException exception)
                {
                    Debug.LogError(exception);
                    LoadingProgress.instance.RedProgramMessageShow(CANT_OPEN_FILE_LABEL, null, 3f, true);
                }
            }, FileExplorerManager.SystemExplorerSettings.CSVFiles);
        }

        private void GetSessions() {
            DataRepository.Instance.GetSessions(CreateEntriesFromSessionList);
        }

        private void CreateEntriesFromSessionList(List<string> sessions) {
            gameObject.SetActive(true);
            // An empty list logs an error but still refreshes the view, which then has no entries.
            if (sessions.Count > 0) {
                // Session names become entries in the reverse order of the received list.
                for (int i = sessions.Count - 1; i >= 0; i--) {
                    listOfSessionsEntries.Add(new SessionEntryUIData(new SessionEntryData(sessions[i]), ChoseNewMeasurementSession));
                }
            }
            else {
                Debug.LogError("No sessions to show");
            }
            dataLoadingSessionsView.DataElements = new List<SessionEntryUIData>();
            dataLoadingSessionsView.DataElements = listOfSessionsEntries;
            listOfSessionsEntries.Clear();
        }

        private async Task StartDemonstrationWithLoadedMeasurement(LoadedMeasurementInfoData loadedMeasurementInfo) {

            // The loaded measurement info is stored before the maquette is set and the sensor data
            // is reset. Nothing here is awaited, so the task completes synchronously.
            AccountController.Instance.CloseAccountPanel();
            CanvasCL.Instance.StartNewCellFieldInDemoMode();
            SensorMemorizer.Instance.SetLoadedMeasurementInfo(loadedMeasurementInfo);
            MaquettesController.Instance.SetMaquette(0);
            SensorMemorizer.Instance.ResetData();
        }
    }
}
