/*
 * Saves a graph block as a flat list of strings and restores it from such a list. A saved list
 * holds measurement ids, one legend-title entry of the form key, ':', title, and whatever entries
 * the graph components add for locked sensors and preferences. On load, ManageLoadedData pulls the
 * title out of the list and keeps only entries without ':' as measurement ids. SetMyDataToBlock
 * then initialises the legend and loads each measurement through the components, taking the report
 * or progress path depending on the canvas mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;
using CL.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace Assets.Scripts.CL
{
	[RequireComponent(typeof(RectTransform))]
	public class GraphBlock : BlockWithShowInReportSwitching
	{
		[SerializeField]
		private LegendWindow legendWindow = default;

		[SerializeField]
		private GraphComponents components = default;

		private const string LEGEND_WINDOW_TITLE_KEY = "LEGEND_WINDOW_TITLE";

		private const string LEGEND_WINDOW_TITLE_DELIMITER = ":";

		/// <summary>
		/// Only ever appended to, by ManageLoadedData, and read by LoadData and by the empty check
		/// in SetMyDataToBlock.
		/// </summary>
		private List<string> loadedMeasurements = new List<string>();

		private string loadedLegendTitle = "";

		protected override void SwitchUniqueObjectsByMode()
		{
			bool editOrDemoMode = CanvasCL.Mode.Resolve(ModeCheck.EditOrDemo);
			legendWindow.SetStateOfInputFieldInteractivity(editOrDemoMode);
		}

		protected override void SwitchToolbarHandlerByMode() {
			SetBlockToChoosableState();
		}

		public override string GetBlockType() {
			return "graph";
		}

		public override async Task<BlockReportData> GetBlockDataForReport()
		{
			var (displayedNames, idsForLoad) = await components.GetMeasurementFiles();

			// The legend entry is added only to this copy, so idsForLoad reaches the report data
			// without it.
			var idsForSave = idsForLoad.ToList(); // copy

			AddLegendTitleToData(idsForSave);

			BlockData blockDataForSave = new BlockData(idsForSave, GetBlockType(), Location, GetID(), GetAttachments());

			return new BlockReportData(blockDataForSave, idsForLoad, displayedNames);
		}

		public override bool IsSavingToProgress() {
			return true;
		}

		/// <summary>
		/// формируем список из id измерений
		/// </summary>
		protected override async Task<List<string>> GetMyDataAsync(bool needMeasurements)
		{
			var dataStrings = new List<string>();

			if (needMeasurements) {
				var activeNotLockedRendererIds = components.GetSessionMeasurementIDs().ToList();

				dataStrings.AddRange(activeNotLockedRendererIds);
			}

			// The title entry goes after the measurement ids and before any locked sensor or
			// preference entries.
			AddLegendTitleToData(dataStrings);

			components.TryAddLockedSensor(dataStrings);
			components.TryAddLockedPreferences(dataStrings);

			return dataStrings;
		}

		private void AddLegendTitleToData(List<string> data)
		{
			var legendTitleEntry = LEGEND_WINDOW_TITLE_KEY + LEGEND_WINDOW_TITLE_DELIMITER + legendWindow.GetTitle();
			data.Add(legendTitleEntry);
		}

		/// <summary>
		/// Настраивает датчик и добавляет на график ранее сохранённые измерения
		/// </summary>
		/// <param name="data">список данных для загрузки измерений на графике</param>
		protected override async Task SetMyDataToBlock(List<string> data, string dlc, long studyID)
		{
			// An empty list returns before the legend window is initialised.
			if (data.Count == 0) return;

			ManageLoadedData(data);

			// Locked preferences and sensor data are applied only outside report mode, and only
			// when the list yielded no measurement ids. These calls receive the list with the
			// title entry already removed.
			if (!CanvasCL.Mode.Resolve(ModeCheck.IsReport) && loadedMeasurements.Count == 0)
			{
				components.TrySetLockedPreferencesOnGraph(data);
				components.TrySetLockedSensorsData(data);
			}

			InitLegendWindow();

			try
			{
				if (CanvasCL.Mode.Resolve(ModeCheck.IsReport))
					await LoadReportData();
				else
					await LoadProgressData();
			}
			catch (BlockLoadException ex)
			{
				Debug.LogError($"failed to load graph data: {ex}");
				// Only BlockLoadException is caught here; any other exception propagates to the
				// caller.
				LoadingProgress.instance.RedProgramMessageShow(FAILED_TO_LOAD_MEASUREMENT_LABEL);
			}
		}

		private void ManageLoadedData(List<string> data)
		{
			// Only the first entry containing the key is taken and removed. Splitting into at most
			// two parts keeps colons inside the title, so "LEGEND_WINDOW_TITLE:Temp: A" yields
			// "Temp: A".
			int legendTitleIndex = data.FindIndex(entry => entry.Contains(LEGEND_WINDOW_TITLE_KEY));
			if (legendTitleIndex != -1)
			{
				loadedLegendTitle = data.ElementAt(legendTitleIndex).Split(new[] { LEGEND_WINDOW_TITLE_DELIMITER }, 2, StringSplitOptions.None)[1];
				data.RemoveAt(legendTitleIndex);
			}

			// Entries containing ':' are treated as keyed data rather than measurement ids and are
			// skipped.
			loadedMeasurements.AddRange(data.Where(entry => !entry.Contains(':')));
		}

		private void InitLegendWindow()
		{
			legendWindow.Init(loadedLegendTitle);
		}

		public override void AfterWidgetAdded(Vector2Int position, Vector2Int size)
		{
			base.AfterWidgetAdded(position, size);

			components.OnWindowResized();
		}

		private async Task LoadReportData()
		{
			await LoadData(true);
		}

		private async Task LoadProgressData()
		{
			await LoadData(false);
		}

		private async Task LoadData(bool forReport)
		{
			// Measurements load one at a time, in saved order, each awaited before the next
			// starts.
			foreach (string measurement in loadedMeasurements)
			{
				// The sensor id is the text before the first '_', and the measurement id is
				// everything after it, including the '_'. For example, "12_345" gives "12" and
				// "_345". Text with no '_' gives the whole string as the sensor id and an empty
				// measurement id.
				var splitted = measurement.Split("_");
				var idOfSensor = splitted[0]; // hardcode
				var idOfMeasurement = measurement.Substring(idOfSensor.Length); // hardcode

				if (forReport) {
					await components.TryAddMeasurementFromReport(idOfSensor, idOfMeasurement);
				}
				else {
					await components.TryAddMeasurementFromProgress(idOfSensor, idOfMeasurement);
				}
			}
		}

		protected override int MinSizeX => 26;

		protected override int MinSizeY => 16;
		public override void OnMovedToOrFromBlockDisplay() {
			base.OnMovedToOrFromBlockDisplay();
			components.TryInvokeOnSensorLogic(
				sensorFunc => sensorFunc.OnMovedToBlockDisplay()
			);
		}

		/// <summary>
		/// Calls the shared handler after the base hook, so the base OnMovedToOrFromBlockDisplay
		/// runs as well and the sensor logic is notified.
		/// </summary>
		public override void OnReturnedFromBlockDisplay() {
			base.OnReturnedFromBlockDisplay();

			OnMovedToOrFromBlockDisplay();
		}
	}
}
