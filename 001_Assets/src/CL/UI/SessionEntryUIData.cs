/*
 * Bundles session entry data with the async callback to run when a loaded measurement is chosen.
 * The constructor requires both and supplies no default callback.
 */
using System;
using System.Threading.Tasks;
using Assets.Scripts.CL.UI;
using UnityEngine.Events;

namespace CL.UI
{
    public class SessionEntryUIData
    {
        public SessionEntryData SessionEntryData { get; set; }
        public Func<LoadedMeasurementInfoGUI, Task> OnLoadedMeasurementChosen { get; set; }

        public SessionEntryUIData(SessionEntryData sessionEntryData, Func<LoadedMeasurementInfoGUI, Task> onLoadedMeasurementChosen)
        {
            SessionEntryData = sessionEntryData;
            OnLoadedMeasurementChosen = onLoadedMeasurementChosen;
        }
    }
}
