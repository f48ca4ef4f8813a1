/*
 * Gives outside code one entry point to a graph window's popup, axes, grid background and
 * dropdowns. Each call is forwarded to the serialized component that owns that state. Awake links
 * the toggle button to the popup and grid-type changes to the abscissa dropdown. The Init, Sub and
 * Callback methods connect the dropdowns and background to caller actions, and matching Unsub and
 * Clear methods release them. Axis-specific calls pick a component by AxisType. Several grid
 * changes are followed by refilling the horizontal axis, so its labels follow the background.
 */
using System;
using CL.GraphRendering;
using CL.GraphRendering.VisualGraphTools;
using CL.GraphRendering.VisualGraphTools.WindowBackgroundTools;
using CL.UI.GraphLineWidthIncreasers;
using CL.UI.UIMechanics;
using UnityEngine;

namespace Assets.Scripts.CL.GraphRendering
{
    public class GraphWindowController : MonoBehaviour
    {
        /// <summary>
        /// These are scene references set in the Inspector and used without null checks. Awake
        /// already needs the watcher, the background and the abscissa dropdown.
        /// </summary>
        [SerializeField] private PopupWindow popupWindow;
        [SerializeField] private ButtonInteractionWatcher buttonInteractionWatcher;
        [SerializeField] private GraphWindowBackground windowBackground;
        [SerializeField] private MarkingFrequencyDropdownHandler dropdownHandlerForOrdinata;
        [SerializeField] private MarkingFrequencyDropdownHandler dropdownHandlerForAbscissa;
        [SerializeField] private HorizontalAxis horizontalAxis;
        [SerializeField] private VerticalAxis mainVerticalAxis;
        [SerializeField] private VerticalAxis secondaryVerticalAxis;
        [SerializeField] private SecondVerticalAxisDropdownHandler secondVerticalAxisDropdownHandler;
        
        
        
        private void Awake()
        {
            // Awake registers these two hooks once, and this class never removes them. Grid-type
            // changes then toggle whether the abscissa dropdown can be used.
            buttonInteractionWatcher.InitClickAction(UpdateStateOfWindow);
            windowBackground.SubscribeOnGridTypeChange(dropdownHandlerForAbscissa.ChangeDropdownInteractivity);
        }

        private void UpdateStateOfWindow()
        {
            popupWindow.UpdateStateOfWindow();
        }

        public void TurnOffWindow()
        {
            popupWindow.TurnOffWindow();
        }
        
        
        
        
        
        
        /// <summary>
        /// Dropdown selections go out to the caller's actions, and line-count changes inside the
        /// background flow back into the dropdowns. The ordinate handler's method is passed first
        /// and the abscissa handler's second, so the argument order decides which dropdown each
        /// count reaches.
        /// </summary>
        public void InitCallbacks(Action<int> abscissaUpdateAction, Action<int> ordinateUpdateAction)
        {
            dropdownHandlerForAbscissa.InitMarkingFrequencyUpdatedAction(abscissaUpdateAction);
            dropdownHandlerForOrdinata.InitMarkingFrequencyUpdatedAction(ordinateUpdateAction);
            windowBackground.InitActionsForLinesCountChanged(dropdownHandlerForOrdinata.OnMarkingFrequencyUpdatedFromData, dropdownHandlerForAbscissa.OnMarkingFrequencyUpdatedFromData);
        }
        
        /// <summary>
        /// Undoes only the two dropdown subscriptions made by InitCallbacks.
        /// </summary>
        public void ClearCallbacks()
        {
            dropdownHandlerForOrdinata.UnsubscribeFromMarkingFrequencyUpdatedAction();
            dropdownHandlerForAbscissa.UnsubscribeFromMarkingFrequencyUpdatedAction();
        }
        
        
        
        
        //axis
        public void UnsubscribeFromThickness()
        {
            // Counterpart of SubToThicknessUpdates, covering the same three components. Like it,
            // it leaves out the secondary vertical axis.
            horizontalAxis.UnsubFromThicknessUpdates();
            mainVerticalAxis.UnsubFromThicknessUpdates();
            windowBackground.UnsubFromThicknessUpdates();
        }
        
        public void SubToThicknessUpdates(GraphLinesThicknessUpdaterWindow lineThicknessUpdaterWindow)
        {
            // Thickness changes from both axes are reported to the same window handler.
            // Dashed-line thickness from the background goes to a separate handler.
            horizontalAxis.InitAction(lineThicknessUpdaterWindow.OnAxisThicknessUpdatedFromData);
            mainVerticalAxis.InitAction(lineThicknessUpdaterWindow.OnAxisThicknessUpdatedFromData);
            windowBackground.InitActionForDashedLinesThickness(lineThicknessUpdaterWindow.OnDashedLinesThicknessUpdatedFromData);
        }

        public void FillHorizontalAxis(bool isWindowOnStart)
        {
            windowBackground.FillHorizontalAxis(horizontalAxis, isWindowOnStart);
        }

        public int GetVerticalLineCount()
        {
            return windowBackground.GetVerticalLineCount();
        }

        public void SwitchUnitsOnAxis(AxisType type, bool state)
        {
            switch (type)
            {
                case AxisType.Horizontal:
                    horizontalAxis.SwitchMeasurementUnits(state);
                    break;
                case AxisType.VerticalMain:
                    mainVerticalAxis.SwitchMeasurementUnits(state);
                    break;
                case AxisType.VerticalSecondary:
                    secondaryVerticalAxis.SwitchMeasurementUnits(state);
                    break;
                default:
                    // Only values outside the three known axis types reach this branch.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// The secondary vertical axis is not given this color.
        /// </summary>
        public void SetAxisColors(Color color)
        {
            horizontalAxis.SetAxisColor(color);
            mainVerticalAxis.SetAxisColor(color);
        }

        public void ResetTexts(bool affectSecondAxis)
        {
            // The main and horizontal axes lose their value labels, and the main axis's units are
            // switched off. When included, the secondary axis only loses its labels and keeps its
            // units.
            mainVerticalAxis.TurnOffValueGUIs();
            horizontalAxis.TurnOffValueGUIs();
            mainVerticalAxis.SwitchMeasurementUnits(false);
            if (affectSecondAxis)
            {
                secondaryVerticalAxis.TurnOffValueGUIs();
            }
        }

        public void InitSecondAxisDropdown(Func<System.Collections.Generic.IEnumerable<GraphRendererBase>> renderersGetter)
        {
            secondVerticalAxisDropdownHandler.Init(renderersGetter);
        }
        public void SetThicknessOfAxes(float newThickness, bool isSilent, bool affectSecondAxis)
        {
            horizontalAxis.SetThicknessOfAxisLines(newThickness, isSilent);
            mainVerticalAxis.SetThicknessOfAxisLines(newThickness, isSilent);
            if (affectSecondAxis)
            {
                // The secondary axis is always updated non-silently, whatever isSilent says.
                secondaryVerticalAxis.SetThicknessOfAxisLines(newThickness, false);
            }
        }


        //grid

        public void Init(BoundPositions bounds)
        {
            // InitDashLineCounts runs this same background setup itself before setting line
            // counts.
            windowBackground.Init(bounds);
        }
        
        public void InitTimeHolder(GraphTimeWindowHolder timeWindowHolder)
        {
            windowBackground.InitTimeHolder(timeWindowHolder);
        }
        
        
        public void OnRendererDetached(GraphRendererBase detachedRenderer)
        {
            secondVerticalAxisDropdownHandler.OnRendererDetached(detachedRenderer);
        }

        public void SubToSecondAxis(Action<GraphRendererBase> onSecondAxisRendererSelected, Action onSecondAxisRendererDeselected)
        {
            // These are standard event += and -=. UnsubFromSecondAxis removes handlers only when
            // given the same delegate instances, and subscribing twice adds the handler twice.
            secondVerticalAxisDropdownHandler.OnRendererSelected += onSecondAxisRendererSelected;
            secondVerticalAxisDropdownHandler.OnRendererDeselected += onSecondAxisRendererDeselected;
        }

        public void UnsubFromSecondAxis(Action<GraphRendererBase> onSecondAxisRendererSelected, Action onSecondAxisRendererDeselected)
        {
            secondVerticalAxisDropdownHandler.OnRendererSelected -= onSecondAxisRendererSelected;
            secondVerticalAxisDropdownHandler.OnRendererDeselected -= onSecondAxisRendererDeselected;
        }

        public void SetAxisValuesByRange(AxisType type, Vector2 valueRange)
        {
            switch (type)
            {
                case  AxisType.VerticalMain:
                    // The mark count is read from the background's HorizontalLineCount at call
                    // time. valueRange.x and valueRange.y are passed as the first two arguments,
                    // in that order.
                    mainVerticalAxis.SetAxisValuesByRange(valueRange.x, valueRange.y, windowBackground.HorizontalLineCount);
                    break;
                case AxisType.VerticalSecondary:
                    secondaryVerticalAxis.SetAxisValuesByRange(valueRange.x, valueRange.y, windowBackground.HorizontalLineCount);
                    break;
                // The horizontal axis is not supported here and throws like an unknown type.
                // SwitchAxisValues and ShowMeasurementUnits behave the same way.
                case AxisType.Horizontal:
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public void SwitchAxisValues(AxisType type, bool show)
        {
            switch (type)
            {
                case  AxisType.VerticalMain:
                    mainVerticalAxis.SwitchAxisValues(show);
                    break;
                case AxisType.VerticalSecondary:
                    secondaryVerticalAxis.SwitchAxisValues(show);
                    break;
                case AxisType.Horizontal:
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public void ShowMeasurementUnits(AxisType type, string text)
        {
            switch (type)
            {
                case  AxisType.VerticalMain:
                    mainVerticalAxis.ShowMeasurementUnits(text);
                    break;
                case AxisType.VerticalSecondary:
                    secondaryVerticalAxis.ShowMeasurementUnits(text);
                    break;
                case AxisType.Horizontal:
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
        
        public void SetChosenRendererForSecondAxis(GraphRendererBase graphRenderer)
        {
            secondVerticalAxisDropdownHandler.SetChosenRenderer(graphRenderer);
        }
        
        /// <summary>
        /// Re-runs the background Init with the bounds, then sets both counts non-silently. The
        /// vertical call passes true as its last flag, while SetDashLineCount passes false.
        /// </summary>
        public void InitDashLineCounts(BoundPositions bounds, int horizontalLinesAmount, int verticalLinesAmount)
        {
            windowBackground.Init(bounds);
            windowBackground.SetCountOfHorizontalLines(horizontalLinesAmount, false);
            windowBackground.SetCountOfVerticalsLines(verticalLinesAmount, false, true);
        }
        
        public void OnBoundsChanged(BoundPositions bounds)
        {
            windowBackground.OnBoundsChanged(bounds);
        }

        public void SetScale(float newScale)
        {
            windowBackground.SetScale(newScale);
        }
        

        public void SetThicknessOfLines(float newThickness, bool silently)
        {
            windowBackground.SetThicknessOfLines(newThickness, silently);
        }
        
        public void RedrawBackground()
        {
            windowBackground.ForceRedraw();
        }
        
        public void SetDashLineCount(bool isHorizontal, int count, bool silently)
        {
            // Horizontal and vertical counts go through different background methods. The early
            // return keeps the vertical call from also running.
            if (isHorizontal)
            {
                windowBackground.SetCountOfHorizontalLines(count, silently);
                return;
            }
            windowBackground.SetCountOfVerticalsLines(count, silently, false);
        }

        public void OnStaticGridToggleSwitched(bool isOn)
        {
            windowBackground.TryChangeGridState(isOn);
            // After the grid state changes, the horizontal axis is refilled with isWindowOnStart
            // set to true. The frequency and time-holder handlers below follow the same order.
            windowBackground.FillHorizontalAxis(horizontalAxis, true);
        }

        public void OnDynamicGridFreqInputFieldChanged(string value)
        {
            // Text that does not parse as an int, such as "" or "abc", is ignored, and neither the
            // background nor the axis is touched. "12" becomes 12 and is passed on.
            if (int.TryParse(value, out int freq))
            {
                windowBackground.TryUpdateDynamicGridFreq(freq);
                windowBackground.FillHorizontalAxis(horizontalAxis, true);
            }
        }

        public void OnTimeHolderRecreated(GraphTimeWindowHolder graphTimeWindowHolder)
        {
            windowBackground.OnTimeHolderRecreated(graphTimeWindowHolder);
            windowBackground.FillHorizontalAxis(horizontalAxis, true);
        }

        public void OnFunctionalityEnabled(bool isPacketMode)
        {
            windowBackground.OnFunctionalityEnabled(isPacketMode);
        }
    }
}
