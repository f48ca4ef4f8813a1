/*
 * Keeps at most one graph tool enabled and falls back to scroll mode when none is, updating the
 * scroll button and the chosen-tool window's sprite to match. It also passes update, reset,
 * destroy and count calls to every tool and lays out fixed displays again after a window resize.
 */
using CL;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.CL
{
    public class GraphToolsController : MonoBehaviour
    {
        [SerializeField]
        private GraphToolZone toolZone;
        [SerializeField]
        private ValueDisplay defaultValueDisplay;
        [SerializeField]
        private TimeDisplay defaultTimeDisplay;
        [SerializeField]
        private GraphTool[] tools;

        [SerializeField]
        private ButtonWithExtendedGUIUpdate scrollToolButton;

        [SerializeField]
        private global::CL.GraphRendering.VisualGraphTools.WindowBackgroundTools.GraphChosenToolWindow graphChosenToolWindow;

        /// <summary>
        /// Index into tools of the enabled tool; -1 means scroll mode.
        /// </summary>
        private int enabledToolIndex = -1;
        private bool isStream;

        private void Awake()
        {
            defaultValueDisplay.Init();
            defaultTimeDisplay.Init();
        }

        public void Init(bool isStream)
        {
            this.isStream = isStream;
        }

        /// <summary>
        /// Disables the previous tool, or leaves scroll mode if there was none, before enabling the
        /// new one with the stream flag. Passing the already enabled index disables that tool and
        /// then enables it again.
        /// </summary>
        public void EnableTool(int indexToEnable)
        {            
            if (enabledToolIndex > -1)
            {
                tools[enabledToolIndex].DisableTool();
            }
            else
            {
                SetStateToScrollModeTool(false);
            }

            tools[indexToEnable].EnableTool(isStream);
            enabledToolIndex = indexToEnable;

            SetChosenToolWindowWithSprite(tools[indexToEnable].GetSpriteOfTool());
        }

        /// <summary>
        /// Also disables the tool zone, so its pointer callbacks stay off until SetActions runs
        /// again.
        /// </summary>
        public void DisableAllTools()
        {
            foreach (GraphTool tool in tools)
            {
                tool.DisableTool();
            }

            toolZone.DisableTools();
            
            enabledToolIndex = -1;

            SetStateToScrollModeTool(true);
        }

        private void SetStateToScrollModeTool(bool state)
        {
            scrollToolButton.SetStateToButton(state);

            // The sprite changes here only when entering scroll mode; when leaving it, EnableTool
            // sets the new tool's sprite.
            if (state == true)
            {
                SetChosenToolWindowWithSprite(scrollToolButton.GetSprite());
            }
        }

        private void SetChosenToolWindowWithSprite(Sprite sprite)
        {
            graphChosenToolWindow.UpdateSprite(sprite);
        }

        public void UpdateTools()
        {
            foreach (GraphTool tool in tools)
            {
                tool.UpdateTool();
            }
        }

        private void ResetToolsPositions()
        {
            foreach (GraphTool tool in tools)
            {
                tool.ResetPositions();
            }
        }

        public void DestroyAllDisplays()
        {
            foreach (GraphTool tool in tools)
            {
                tool.DestroyAllDisplays();
            }
        }

        private void UpdateToolZoneRectInfo()
        {
            toolZone.UpdateRectInfo();
        }

        private int GetSpawnedTootsCount()
        {
            int count = 0;

            foreach (GraphTool tool in tools)
            {
                count += tool.GetSpawnedToolsCount();
            }

            return count;
        }

        /// <summary>
        /// Skipped when no fixed displays exist. Rect info is refreshed first because
        /// ResetPositions relies on the cached sizes and compensator; UpdateTools then refreshes
        /// the data.
        /// </summary>
        public void OnWindowResized()
        {
            if (GetSpawnedTootsCount() == 0)
            {
                return;
            }

            UpdateToolZoneRectInfo();
            ResetToolsPositions();
            UpdateTools();
        }

        public List<TimeSliceData> GetAllTimeSlices()
        {
            List<TimeSliceData> results = new List<TimeSliceData>();

            // Takes the first ValueDisplayTool in tools; if there is none, it logs an error and
            // returns an empty list.
            GraphTool timeTool = tools.FirstOrDefault(t => t is ValueDisplayTool);

            if(timeTool == null)
            {
                Debug.LogError("GetAllTimeSlices: UNEXPECTED BEHAVIOUR!");
                return results;
            }

            var valueDisplayTool = (ValueDisplayTool)timeTool;

            results = valueDisplayTool.GetTimeSliceDataSorted();
            return results;
        }
    }
}
