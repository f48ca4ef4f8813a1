/*
 * Turns the panel's mode toggles, window-size field and threshold field into an immutable
 * ClampingParams snapshot, which other code reads through GetClampingParams or
 * ClampingToPointsEnabled. Awake hooks the popup button and gathers the six mode toggles. Start
 * applies the default window and builds the first snapshot, so the snapshot is unset until then.
 * After that, every toggle or input callback rebuilds the snapshot from the current UI state
 * instead of changing it in place. The mode toggles behave as a radio group. Corners and breaks
 * modes refuse to switch on while the threshold toggle is off.
 */
using System.Collections.Generic;
using CL.UI.UIMechanics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

namespace Assets.Scripts.CL
{
	public class ExtremumsPanel : MonoBehaviour
	{
		[SerializeField] private PopupWindow popupWindow = default;
		[SerializeField] private ButtonInteractionWatcher buttonInteractionWatcher = default;
		#region toggles_extremum
		[SerializeField] private Toggle extremumToggle = default;
		[SerializeField] private Toggle inflectionToggle = default;
		[SerializeField] private Toggle cornersToggle = default;
		[SerializeField] private Toggle breaksToggle = default;
		[SerializeField] private Toggle timeBreaksToggle = default;
		[SerializeField] private Toggle noMagnetizationToggle = default;
		[SerializeField] private TMP_InputField windowSizeInput = default;
		#endregion
		#region toggles_corners

		[SerializeField] private Toggle thresholdToggle = default;
		[SerializeField] private TMP_InputField thresholdInput = default;

		#endregion

		private int searchWindowSize;
		private float threshold;

		/// <summary>
		/// Window input is clamped to 2..50. For example, "100" becomes 50, "1" becomes 2, and
		/// unparsable text falls back to 5.
		/// </summary>
		private const int DEFAULT_WINDOW = 5,
						  MIN_WINDOW = 2,
						  MAX_WINDOW = 50;

		private const float DEFAULT_THRESHOLD = 0f,
						  MIN_THRESHOLD = 0f;

		/// <summary>
		/// Message id shown in red when corners or breaks is enabled while the threshold toggle is
		/// off.
		/// </summary>
		private const string MESSAGE_THRESHOLD_DEMAND_TO_TURN_ON = "newcl_label_1616";

		private ClampingParams clampingParams;
		private List<Toggle> modeToggles; // access to mode toggles for turning off all of them except one in OnValueChanged callback  

		public bool ClampingToPointsEnabled
		{
			get
			{
				return clampingParams.ClampingToPointsEnabled;
			}
		}

		public ClampingParams GetClampingParams() {
			return clampingParams;
		}

		private void Awake() 
		{
			// Clicks on the watched button toggle the popup through UpdateStateOfWindow.
			buttonInteractionWatcher.InitClickAction(UpdateStateOfWindow);

			modeToggles = new List<Toggle>() 
			{
				extremumToggle,
				inflectionToggle,
				cornersToggle,
				breaksToggle,
				timeBreaksToggle,
				noMagnetizationToggle
			};
		}

		private void UpdateStateOfWindow()
		{
			popupWindow.UpdateStateOfWindow();
		}

		public void TurnOffWindow() {
			popupWindow.TurnOffWindow();
		}

		private void Start()
		{
			SetWindowSize(DEFAULT_WINDOW);
			UpdateClampingParams();
		}

		private void UpdateClampingParams() {
			clampingParams = new ClampingParams(extremumToggle.isOn, inflectionToggle.isOn,
												cornersToggle.isOn,
												breaksToggle.isOn, timeBreaksToggle.isOn,
												searchWindowSize, thresholdToggle.isOn, threshold);
		}
		
		/// <summary>
		/// Sets the given toggle on and every other mode toggle off, without firing their
		/// callbacks, so the handlers do not recurse. The clicked toggle is forced on even when the
		/// user tried to turn it off, so clicking an active mode leaves it active.
		/// </summary>
		private void OnAnyToggleChanged(Toggle toggle) 
		{
			foreach (Toggle t in modeToggles)
			{
				if (t != toggle)
					t.SetIsOnWithoutNotify(false);
				else
					t.SetIsOnWithoutNotify(true);
			}
			UpdateClampingParams();
		}

		public void OnExtremumToggleChanged(bool value) {
			OnAnyToggleChanged(extremumToggle);
		}

		public void OnInflectionToggleChanged(bool value) {
			OnAnyToggleChanged(inflectionToggle);
		}
		public void OnCornersToggleChanged(bool value) {
			// Turning corners on without a threshold is undone and the snapshot is left as it was.
			// Turning it off falls through to OnAnyToggleChanged, which sets it back on.
			if (value && !thresholdToggle.isOn) {
				LoadingProgress.instance.RedProgramMessageShow(MESSAGE_THRESHOLD_DEMAND_TO_TURN_ON, null, 3f);
				cornersToggle.SetIsOnWithoutNotify(false);
				return;
			}
			OnAnyToggleChanged(cornersToggle);
		}
		public void OnBreaksToggleChanged(bool value) {
			if (value && !thresholdToggle.isOn) {
				LoadingProgress.instance.RedProgramMessageShow(MESSAGE_THRESHOLD_DEMAND_TO_TURN_ON, null, 3f);
				breaksToggle.SetIsOnWithoutNotify(false);
				return;
			}
			OnAnyToggleChanged(breaksToggle);
		}
		public void OnTimeBreaksToggleChanged(bool value) {
			OnAnyToggleChanged(timeBreaksToggle);
		}
		public void OnDisableMagnetizationToggleChanged(bool value) {
			OnAnyToggleChanged(noMagnetizationToggle);
		}
		public void OnThresholdToggleChanged(bool value) {
			UpdateClampingParams();
		}

		public void OnWindowSizeSubmit(string newValue) {
			Debug.Log($"OnWindowSizeSubmit");
			// A failed parse, such as empty or "abc", resets the window to the default of 5
			// instead of keeping the previous value.
			if (int.TryParse(newValue, out int value))
				SetWindowSize(value);
			else
				SetWindowSize(DEFAULT_WINDOW);
			UpdateClampingParams();
		}
		
		private void SetWindowSize(int parsedSize) {
			searchWindowSize = Mathf.Clamp(parsedSize, MIN_WINDOW, MAX_WINDOW);
			// Writes the clamped value back so the field shows what is actually used, for example
			// "100" is shown as "50".
			windowSizeInput.text = $"{searchWindowSize}";
		}

		public void OnThresholdSizeSubmit(string newValue) {
			Debug.Log($"OnThresholdSizeSubmit");
			// Tries the current culture first, then retries with commas turned into dots under the
			// invariant culture. For example, under a dot-decimal culture "0,5" fails the first
			// parse and then yields 0.5. If both parses fail, the threshold becomes 0.
			if (float.TryParse(newValue, NumberStyles.Float, CultureInfo.CurrentCulture, out float value))
				SetThreshold(value);
			else if (float.TryParse(newValue.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out float invariantValue))
				SetThreshold(invariantValue);
			else
				SetThreshold(DEFAULT_THRESHOLD);
			UpdateClampingParams();
		}

		private void SetThreshold(float parsedValue) {
			// Zero and negative values collapse to the default, so -2 is stored as 0.
			threshold = parsedValue > MIN_THRESHOLD ? parsedValue : DEFAULT_THRESHOLD;
			thresholdInput.text = $"{threshold}";
		}
	}

	/// <summary>
	/// Immutable settings snapshot that ExtremumsPanel rebuilds whenever its UI changes.
	/// </summary>
	public class ClampingParams {
		public bool Extremums { get; }
		public bool Inflections { get; }
		public bool Corners { get; }
		public bool Breaks { get; }
		public bool TimeBreaks { get; }
		public int WindowSize { get; }
		public bool UseThreshold { get; }
		public float Threshold { get; }

		/// <summary>
		/// No-magnetization mode has no flag here, so while it is the selected mode this property
		/// is false.
		/// </summary>
		public bool ClampingToPointsEnabled {
			get {
				return Extremums || Inflections ||
					Corners || Breaks || TimeBreaks;
			}
		}

		public ClampingParams(
			bool extremums,
			bool inflections,
			bool corners,
			bool breaks,

			bool timeBreaks,
			int windowSize,

			bool useThreshold,
			float threshold
		) {
			Extremums = extremums;
			Inflections = inflections;
			Corners = corners;
			Breaks = breaks;

			TimeBreaks = timeBreaks;
			WindowSize = windowSize;

			UseThreshold = useThreshold;
			// An effectively zero threshold with UseThreshold on is replaced by 0.0001. This is
			// the case when the threshold toggle is enabled while the field still holds the
			// default 0.
			if (UseThreshold && Mathf.Abs(threshold) < 0.000001f) {
				Debug.LogError("Using threshold without setting threshold value! setting it to 0.0001");
				Threshold = 0.0001f;
			}
			else
				Threshold = threshold;
		}
	}
}
