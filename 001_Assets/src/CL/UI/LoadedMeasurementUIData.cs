/*
 * Bundles loaded measurement info with an async callback that takes a LoadedMeasurementInfoGUI.
 * Both can be replaced later through public setters.
 */
using System;
using System.Threading.Tasks;
using Assets.Scripts.CL.UI;
using UnityEngine.Events;

namespace CL.UI
{
    public class LoadedMeasurementUIData
    {
        public LoadedMeasurementInfoData LoadedMeasurementInfoData { get; set; }
        public Func<LoadedMeasurementInfoGUI, Task> OnLoadedMeasurementInfoGUI { get; set; }

        public LoadedMeasurementUIData(LoadedMeasurementInfoData loadedMeasurementInfoData)
        {
            LoadedMeasurementInfoData = loadedMeasurementInfoData;
            // This no-op callback returns an already completed task, so awaiting it without a
            // handler does nothing.
            OnLoadedMeasurementInfoGUI = _ => Task.CompletedTask;
        }

        public LoadedMeasurementUIData(LoadedMeasurementInfoData loadedMeasurementInfoData, Func<LoadedMeasurementInfoGUI, Task> onLoadedMeasurementInfoGUI)
        {
            LoadedMeasurementInfoData = loadedMeasurementInfoData;
            OnLoadedMeasurementInfoGUI = onLoadedMeasurementInfoGUI;
        }
    }
}
