/*
 * Connects the graph toolbar buttons to an IGraphUILinker and keeps their sprites, listeners and
 * interactivity in step with the measurement state. Init must come first, because InitView and the
 * start, stop, pause and ignore handlers all read the stored graph. Buttons belonging to a sensor
 * view are reached only through Action<bool> fields. InitView binds these fields to the view's
 * buttons and ResetActions turns them back into no-ops, so SetButtonsState works whether or not a
 * view is attached. The measurement button and the sensor-values button act as two-state switches:
 * each state change swaps both the listener and the sprite.
 */
using Assets.Scripts.CL.UI;
using CL.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
	public class GraphButtons : MonoBehaviour
	{
		[Header("Управление текущим измерением и (отдельно) фиксацией значений от выбранного датчика")]
		[SerializeField] private ButtonWithExtendedGUIUpdate switchMeasurementButton = default;
		[SerializeField] private ButtonWithExtendedGUIUpdate switchSensorGettingValuesButton = default;
		[SerializeField] private Sprite playButtonImage = default;
		[SerializeField] private Sprite stopButtonImage = default;
		[SerializeField] private Sprite pauseButtonImage = default;

		[SerializeField] private ButtonWithExtendedGUIUpdate switchGraphButton = default;

		[SerializeField] private BackAndForwardButtonsWatcher backAndForwardButtonsWatcher = default;
		[SerializeField] private ButtonWithExtendedGUIUpdate clearAndPauseGraphButton = default;
		[SerializeField] private ButtonWithExtendedGUIUpdate resetMeasurementTimeButton = default;
		[SerializeField] private ButtonWithExtendedGUIUpdate buttonsVisibilityUpdater = default;
		[SerializeField] private EndOfScrollingEventDisplayer endOfScrollingEventDisplayer = default;

		/// <summary>
		/// Set by Init; stays null until then.
		/// </summary>
		private IGraphUILinker graph;

		/// <summary>
		/// инициализируем кнопки слотов для графика и кнопки переключения графика;
		/// регистрируем их слушателей, помещая кнопки в различные группы
		/// </summary>
		public void Init(IGraphUILinker graph) {
			this.graph = graph;

			clearAndPauseGraphButton.RemoveAllAndAddNewListener(graph.StopMeasurementAndClearAllGraphs);
			resetMeasurementTimeButton.RemoveAllAndAddNewListener(graph.RestartMeasurement);
			switchGraphButton.RemoveAllAndAddNewListener(graph.SwitchChosenGraph);
			buttonsVisibilityUpdater.RemoveAllAndAddNewListener(graph.UpdateFullscreenModeState);
		}

		public void InitView(GraphSensorView view) {
			// Binds the state delegates to this view's buttons, so later SetButtonsState calls
			// reach them.
			InitGraphButtonsActions(
				view.DetachAllGraphs.SetStateToButton,
				view.Color.SetStateToColorHolders,
				view.ToTable.SetStateToButton,
				view.SlopeSwitch.SetStateToButton,
				view.OscilloscopeSettings.SetStateToButton,
				view.AddVirtualGraphButton.SetStateToButton,
				view.SlicesToNewBlock.SetStateToButton
			);

			view.ToTable.RemoveAllAndAddNewListener(graph.ShowCurrentMeasurementOnTable);
			view.SlopeSwitch.RemoveAllAndAddNewListener(graph.SwitchSlopeType);
			// Unlike the button listeners, this is an event subscription added with +=, and
			// ResetActions does not remove it.
			view.Color.OnColorChose += graph.OnChosenSensorColorChose;
			view.ButtonsVisibilityUpdater.RemoveAllAndAddNewListener(graph.UpdateFullscreenModeState);
			view.OscilloscopeSettings.RemoveAllAndAddNewListener(graph.SwitchOscilloscopeSettings);

			// Groups the toolbar's visibility button with the view's, so SetButtonsVisibility and
			// SetButtonsState drive both together.
			buttonsVisibilityUpdaterHolder.InitWithButtons(
				new ButtonWithExtendedGUIUpdate[]{
					buttonsVisibilityUpdater, 
					view.ButtonsVisibilityUpdater
				}
			);
		}

		private void InitGraphButtonsActions(
			
			System.Action<bool> changeDetachAllGraphsButtonStateAction,
			System.Action<bool> changeColorComponentButtonStateAction,
			System.Action<bool> changeGraphMeasurementsToTableButtonStateAction,
			System.Action<bool> changeSlopeSwitchButtonStateAction,
			System.Action<bool> changeOscilloscopeSettingsButtonStateAction,
			System.Action<bool> changeCreateVirtualRendererButtonStateAction,
			System.Action<bool> changeSlicesToNewBlockButtonStateAction
		) {
			changeDetachAllGraphsButtonState = changeDetachAllGraphsButtonStateAction;
			changeColorComponentButtonState = changeColorComponentButtonStateAction;
			changeGraphMeasurementsToTableButtonState = changeGraphMeasurementsToTableButtonStateAction;
			changeSlopeSwitchButtonState = changeSlopeSwitchButtonStateAction;
			changeOscilloscopeWindowButtonState = changeOscilloscopeSettingsButtonStateAction;
			changeCreateVirtualRendererButtonState = changeCreateVirtualRendererButtonStateAction;
			changeSlicesToNewBlockButtonState = changeSlicesToNewBlockButtonStateAction;
		}

		/// <summary>
		/// Points every view delegate at an empty action, so SetButtonsState keeps running without
		/// touching the former view's buttons.
		/// </summary>
		public void ResetActions() {
			changeDetachAllGraphsButtonState = delegate { };
			changeColorComponentButtonState = delegate { };
			changeGraphMeasurementsToTableButtonState = delegate { };
			changeSlopeSwitchButtonState = delegate { };
			changeOscilloscopeWindowButtonState = delegate { };
			changeCreateVirtualRendererButtonState = delegate { };
			changeSlicesToNewBlockButtonState = delegate { };

		}

		/// <summary>
		/// метод обновляет кнопку измерения, исходя из того, сохраняет ли датчик полученные от него значения;
		/// также вызывается, когда текущий измерение останавливается при переключении на другой график
		/// </summary>
		public void UpdateSwitchIgnoringSensorValuesButton(bool alreadyUsingValues)
		{
			// обновляем нажатие (и вместе с ним функционал)...
			switchSensorGettingValuesButton.RemoveAllAndAddNewListener(
				alreadyUsingValues ? IgnoreCurrentSensorValues : new UnityEngine.Events.UnityAction(StopIgnoringCurrentSensorValues)
			);

			// ... и только потом спрайт («инвертированная» логика, чтобы возвращать ранее установленному спрайту состояние interactive)
			switchSensorGettingValuesButton.SetSprite(
				alreadyUsingValues ? pauseButtonImage : playButtonImage
			);
		}

		/// <summary>
		/// Flips the switch. The graph ignores values, and the update with false rebinds the button
		/// to StopIgnoringCurrentSensorValues and shows the play sprite.
		/// </summary>
		private void IgnoreCurrentSensorValues()
		{
			graph.IgnoreCurrentSensorValues();

			UpdateSwitchIgnoringSensorValuesButton(false);
		}

		/// <summary>
		/// The reverse of IgnoreCurrentSensorValues: the update with true rebinds the button to
		/// IgnoreCurrentSensorValues and shows the pause sprite.
		/// </summary>
		private void StopIgnoringCurrentSensorValues()
		{
			graph.StopIgnoringCurrentSensorValues();

			UpdateSwitchIgnoringSensorValuesButton(true);
		}

		public void OnBackAndForwardButtonHolderStateChanged(bool state) {
			if (state) {
				backAndForwardButtonsWatcher.EnableBackButton();
				backAndForwardButtonsWatcher.EnableForwardButton();
			}
			else {
				backAndForwardButtonsWatcher.DisableBackButton();
				backAndForwardButtonsWatcher.DisableForwardButton();
			}
		}

		/// <summary>
		/// Each flag drives a fixed set of buttons. anyGraphAttached drives the view buttons and
		/// the visibility holder. anyLiveRendererOnGraph drives measurement, clear and reset.
		/// isChosenSensorActive drives the sensor-values button, hasTwoGraphs the graph switch,
		/// canScroll the back and forward pair, and oscilloscopeAttached the oscilloscope button.
		/// Clear and reset go through SetStateToButton, while the others use SetInteractivityState.
		/// </summary>
		public void SetButtonsState(
		   bool anyGraphAttached, 
		   bool anyLiveRendererOnGraph,
		   bool isChosenSensorActive, 
		   bool hasTwoGraphs, 
		   bool canScroll, bool oscilloscopeAttached
		) {
			changeGraphMeasurementsToTableButtonState(anyGraphAttached);
			changeSlopeSwitchButtonState(anyGraphAttached);
			switchMeasurementButton.SetInteractivityState(anyLiveRendererOnGraph);
			switchSensorGettingValuesButton.SetInteractivityState(isChosenSensorActive);
			switchGraphButton.SetInteractivityState(hasTwoGraphs);
			clearAndPauseGraphButton.SetStateToButton(anyLiveRendererOnGraph);
			resetMeasurementTimeButton.SetStateToButton(anyLiveRendererOnGraph);
			changeDetachAllGraphsButtonState(anyGraphAttached);
			changeColorComponentButtonState(anyGraphAttached);
			OnBackAndForwardButtonHolderStateChanged(canScroll);
			buttonsVisibilityUpdaterHolder.SetInteractivityState(anyGraphAttached);
			changeOscilloscopeWindowButtonState(oscilloscopeAttached);
			changeCreateVirtualRendererButtonState(anyGraphAttached);
			changeSlicesToNewBlockButtonState(anyGraphAttached);
		}

		/// <summary>
		/// While measuring, the main button shows stop and calls StopMeasurement, the sensor-values
		/// button is enabled, and scrolling is disabled.
		/// </summary>
		public void UpdateOnMeasurementStart() {
			switchMeasurementButton.SetSprite(stopButtonImage);
			switchMeasurementButton.RemoveAllAndAddNewListener(graph.StopMeasurement);
			switchSensorGettingValuesButton.SetInteractivityState(true);
			OnBackAndForwardButtonHolderStateChanged(false);
		}

		/// <summary>
		/// The mirror of UpdateOnMeasurementStart: the play sprite, StartMeasurement as the
		/// listener, the sensor-values button disabled, and scrolling enabled again.
		/// </summary>
		public void UpdateOnMeasurementStop() {
			switchMeasurementButton.SetSprite(playButtonImage);
			switchMeasurementButton.RemoveAllAndAddNewListener(graph.StartMeasurement);
			switchSensorGettingValuesButton.SetInteractivityState(false);
			OnBackAndForwardButtonHolderStateChanged(true);
		}

		/// <summary>
		/// Only the sensor-values button changes, so that it resumes the measurement. The main
		/// measurement button keeps its current sprite and listener.
		/// </summary>
		public void UpdateOnMeasurementPaused() {
			switchSensorGettingValuesButton.SetSprite(playButtonImage);
			switchSensorGettingValuesButton.RemoveAllAndAddNewListener(graph.ContinueMeasurement);
		}

		/// <summary>
		/// After a successful scroll into the past there is a later range to return to, so forward
		/// is enabled. A failed scroll shows the end-of-scrolling notice and disables back.
		/// </summary>
		public void OnScrollToPast(bool scrolled) {
			if (scrolled) {
				backAndForwardButtonsWatcher.EnableForwardButton();
			}
			else {
				endOfScrollingEventDisplayer.Show();
				backAndForwardButtonsWatcher.DisableBackButton();
			}
		}

		/// <summary>
		/// The mirror of OnScrollToPast: a successful scroll enables back, and a failed one shows
		/// the notice and disables forward.
		/// </summary>
		public void OnScrollToFuture(bool scrolled) {
			if (scrolled) {
				backAndForwardButtonsWatcher.EnableBackButton();
			}
			else {
				endOfScrollingEventDisplayer.Show();
				backAndForwardButtonsWatcher.DisableForwardButton();
			}
		}

		/// <summary>
		/// Affects only the toolbar's own visibility button, not the one belonging to the view.
		/// </summary>
		public void SwitchVisibilityUpdater(bool state) {
			buttonsVisibilityUpdater.gameObject.SetActive(state);
		}

		public void SetButtonsVisibility(bool fullscreenMode) {
			buttonsVisibilityUpdaterHolder.SetStateToButtons(fullscreenMode);
		}

		public void InitScrollingWatcher(System.Action backButtonCallback, System.Action forwardButtonCallback) {
			backAndForwardButtonsWatcher.Init(backButtonCallback, forwardButtonCallback);
		}

		/// <summary>
		/// Default no-op delegates, so SetButtonsState can be called before InitView.
		/// </summary>
		private System.Action<bool> changeDetachAllGraphsButtonState = delegate { };
		private System.Action<bool> changeColorComponentButtonState = delegate { };
		private System.Action<bool> changeGraphMeasurementsToTableButtonState = delegate { };
		private System.Action<bool> changeSlopeSwitchButtonState = delegate { };
		private System.Action<bool> changeOscilloscopeWindowButtonState = delegate { };
		private System.Action<bool> changeCreateVirtualRendererButtonState = delegate { };
		private System.Action<bool> changeSlicesToNewBlockButtonState = delegate { };

		/// <summary>
		/// Filled by InitView with the toolbar and view visibility buttons, which are then driven
		/// as a group.
		/// </summary>
		private global::CL.UI.ButtonsWithExtendedGUIHolder.ButtonsWithExtendedGUIHolder buttonsVisibilityUpdaterHolder
		= new global::CL.UI.ButtonsWithExtendedGUIHolder.ButtonsWithExtendedGUIHolder();
	}
}
