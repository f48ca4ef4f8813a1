/*
 * Sensor-card layout block that hands all of its data work to CardComponents. Saving stores any
 * locked sensor entry, and report export collects measurement files with their sensor IDs.
 * Restoring takes one of two paths, chosen by whether the canvas is in report mode: outside it the
 * list is locked-sensor data, inside it the first entry names a measurement file to load.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Scripts.CL
{
    public class SensorCardBlock : BlockWithShowInReportSwitching
    {
        [FormerlySerializedAs("widgetComponents")]
        [SerializeField] private CardComponents components;

        /// <summary>
        /// needMeasurements is ignored, and the list may be empty if no locked sensor is added.
        /// </summary>
        protected override Task<List<string>> GetMyDataAsync(bool needMeasurements)
        {
            var result = new List<string>();
            components.TryAddLockedSensor(result);
            return Task.FromResult(result);
        }

        public override async Task<BlockReportData> GetBlockDataForReport()
        {
            var (sensorIDs, measurementFiles) = await components.GetMeasurementFiles();
            return new BlockReportData(
                new BlockData(measurementFiles.ToList(), GetBlockType(), Location, GetID(), GetAttachments()), 
                measurementFiles, sensorIDs);
        }

        /// <summary>
        /// Empty data restores nothing in either mode.
        /// </summary>
        protected override async Task SetMyDataToBlock(List<string> data, string dlc, long studyID)
        {
            if (data.Count == 0)
            {
                return;
            }
            
            if (!CanvasCL.Mode.Resolve(ModeCheck.IsReport))
            {
                components.TrySetLockedSensorsData(data);
                return;
            }
            
            var fileName = data[0];
            // Example: "S1_x" gives sensorID "S1" and dateString "_x", keeping the underscore. A
            // name with no underscore gives the whole name as the ID and an empty date string.
            var sensorID = fileName.Split("_")[0];
            var dateString = fileName.Substring(sensorID.Length);
            try
            {
                await components.TryAddMeasurementFromReport(sensorID, dateString);
            }
            catch (BlockLoadException e)
            {
                Debug.LogError("failed to load card data: " + e);
                LoadingProgress.instance.RedProgramMessageShow(FAILED_TO_LOAD_MEASUREMENT_LABEL, null, 3f, true);
            }
        }

        protected override void SwitchToolbarHandlerByMode()
        {
            SetBlockToChoosableState();
        }

        public override string GetBlockType()
        {
            return "sensorCard";
        }

        protected override int MinSizeX => 8;
        protected override int MinSizeY => 8;
    }
}
