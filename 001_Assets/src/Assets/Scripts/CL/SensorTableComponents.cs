/*
 * Sensor table widget that keeps the block's columns and the functionality's sensor list in step.
 * It marks the block not initialized once the last sensor is removed. A functionality index is
 * always one less than the matching block column, and each delete method converts from its own
 * side. Locked table preferences are loaded from and saved to string lists and pushed to the
 * functionality whenever they are replaced.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Assets.Scripts.CL.Preferences.SensorTablePreferences;
using Assets.Scripts.CL.UI;

namespace Assets.Scripts.CL
{
    public class SensorTableComponents : SensorWidgetComponents<SensorTableBlock, SensorTableFunctionality>
    {
        /// <summary>
        /// A default object lets saving work before any preferences are loaded.
        /// </summary>
        private LockedPreferencesOnSensorTable lockedPreferencesOnSensorTable = new LockedPreferencesOnSensorTable();
        
        public void DeleteColumnFromFunctionality(int index)
        {
            // Functionality index 0 maps to block column 1, so index 2 deletes column 3 and sensor
            // 2.
            block.DeleteColumn(index + 1);
            widgetSensorFunctionality.DetachSensorByIndexAndUpdateUI(index);
            if(widgetSensorFunctionality.IsEmpty())
                SetNotInitializedStateToBlock(true);
        }

        public void DeleteColumnFromBlock(int index)
        {
            block.DeleteColumn(index);
            // Block column 3 maps to sensor index 2.
            widgetSensorFunctionality.DetachSensorByIndexAndUpdateUI(index - 1);
            if(widgetSensorFunctionality.IsEmpty())
                SetNotInitializedStateToBlock(true);
        }

        public override async Task AttachPairsHolders(List<WidgetValuesHolderFromPairs> sliceHolders, int timeWindow)
        {
            await TryInvokeOnSensorLogicAsync(async sensorFunc =>
            {
                // The holders go straight to the functionality, and the block is marked
                // initialized once they are attached.
                await sensorFunc.AttachLoadedMeasurementFromPairsHolders(sliceHolders);
                SetNotInitializedStateToBlock(false);
            });
        }

        public void ExportToCSV()
        {
            widgetSensorFunctionality.ExportToCSV();
        }
        
         public void TrySetLockedPreferencesOnSensorTable(List<string> data)
        {
            var (isSaveDataFound, preferences) = LockedPreferencesOnSensorTable.TryGetLockedPreferencesFromData(data);
            // Missing save data gives fresh default preferences.
            SetLockedPreferencesOnSensorTable(isSaveDataFound ? preferences : new LockedPreferencesOnSensorTable());
        }

        private void SetLockedPreferencesOnSensorTable(LockedPreferencesOnSensorTable preferences)
        {
            this.lockedPreferencesOnSensorTable = preferences;
            // The functionality receives each replacement object, so it always works on the
            // current preferences.
            widgetSensorFunctionality.InitPreferences(lockedPreferencesOnSensorTable);
        }

        public void TryAddLockedPreferences(List<string> data)
        {
            // Appends to the caller's list and leaves existing entries in place.
            string saveData = LockedPreferencesOnSensorTable.PrepareAndGetLockedPreferencesForSaving(GetLockedPreferences());
            data.Add(saveData);
        }

        private LockedPreferencesOnSensorTable GetLockedPreferences()
        {
            return lockedPreferencesOnSensorTable;
        }
    }
}
