/*
 * Window for picking a previously loaded measurement session. It asks the data repository for the
 * session names and turns them into clickable entries in a sessions view. When an entry is
 * clicked, the window highlights it, passes its data to the caller's callback and closes. Only one
 * entry is highlighted at a time, tracked in chosenLoadedSensorGUI.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CL;
using Assets.Scripts.CL.Database;
using Assets.Scripts.CL.UI;
using CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class LoadedSensorsListWindowWithExit : SensorsListWindowWithExit
    {
        [SerializeField] private DataLoadingSessionsView dataLoadingSessionsView;

        private List<SessionEntryUIData> listOfSessionsEntries = new List<SessionEntryUIData>();
        /// <summary>
        /// Replaced on each GetNewLoadedSensor call; the no-op default covers clicks that come
        /// before the first call.
        /// </summary>
        private Action<LoadedMeasurementUIData, bool> chosenSensorCallback = (a, b) => { };
        (bool, LoadedMeasurementInfoGUI) chosenLoadedSensorGUI = (false, new LoadedMeasurementInfoGUI());

        private void ChoseNewMeasurementSession(LoadedMeasurementInfoGUI newChosenLoadedSensorGUI)
        {
            if (chosenLoadedSensorGUI.Item1)
            {
                chosenLoadedSensorGUI.Item2.SetChosenState(false);
            }

            chosenLoadedSensorGUI = (true, newChosenLoadedSensorGUI);
            chosenLoadedSensorGUI.Item2.SetChosenState(true);

            ExitWithChosenSensor();
        }

        protected void ExitWithChosenSensor()
        {
            // The flag passed with the data is always true from this path.
            chosenSensorCallback(chosenLoadedSensorGUI.Item2.GetData(), true);
            Exit();
        }

        public void GetNewLoadedSensor(Action<LoadedMeasurementUIData, bool> chosenSensorCallback)
        {
            SetCanvasForToolsAsParent();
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
                // Entries are added from the second-to-last session back to the first, so for
                // sessions [a, b, c] the list holds b then a.
                for (int i = sessions.Count - 2; i >= 0; i--)
                {
                    listOfSessionsEntries.Add(
                        new SessionEntryUIData(new SessionEntryData(sessions[i]), gui => { ChoseNewMeasurementSession(gui); return System.Threading.Tasks.Task.CompletedTask; }));
                }
            }
            else Debug.LogError("No sessions to show");

            dataLoadingSessionsView.DataElements = listOfSessionsEntries;
            listOfSessionsEntries.Clear();
        }
    }
}
