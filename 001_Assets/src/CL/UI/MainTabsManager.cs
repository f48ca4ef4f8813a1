/*
 * Drives the five main work-panel tabs. It hands their holders to the base tab manager, switches
 * the chosen tab through that base, and refreshes the matching tab controller. It then applies
 * that tab's content height as the work panel's height offset, or resets the offset when the
 * switch fails or demo mode is on for the device, tools and maquette tabs. A static instance gives
 * other code access, and on start it requests all studies once the user is authorized and online.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.CL;
using Newtonsoft.Json;
using Assets.Scripts.CL.UI;

namespace CL.UI
{
    public class MainTabsManager : TabsManager<MainTabButtonsClickHolder, MainTabButtonsType>
    {
        [SerializeField]
        private MainTabButtonsClickHolder deviceMainTabContent;

        [SerializeField]
        private MainTabButtonsClickHolder toolsMainTabContent;

        [SerializeField]
        private MainTabButtonsClickHolder templatesMainTabContent;

        [SerializeField]
        private MainTabButtonsClickHolder studiesMainTab;

        [SerializeField]
        private MainTabButtonsClickHolder maquettesMainTabContent;

        [SerializeField]
        private WorkPanelHeightOffseter workPanelHeightOffseter;

        public static MainTabsManager Instance { get; private set; }

        /// <summary>
        /// The first object becomes the instance and later ones are destroyed, unless
        /// PreloaderContent.outOfAccount is set, in which case the newest object replaces the
        /// stored instance without destroying the old one.
        /// </summary>
        protected override void Awake()
        {
            if (Instance == null)
                Instance = this;
            else if (PreloaderContent.outOfAccount)
                Instance = this;
            else
                Destroy(gameObject);
        }

        public void ResetChosenBlock(bool editMode)
        {
            ActivationHandler.OnModeSwitched(editMode);
        }

        /// <summary>
        /// List order is the order the base class receives the holders; the capacity of 5 matches
        /// the five serialized fields.
        /// </summary>
        protected override void InitTabHoldersList()
        {
            tabsButtonHolders = new List<MainTabButtonsClickHolder>(5)
            {
                deviceMainTabContent, toolsMainTabContent, templatesMainTabContent, studiesMainTab, maquettesMainTabContent
            };
        }

        /// <summary>
        /// Already authorized means fetching at once with both flags true; otherwise the fetch
        /// waits for the username check to report through the event.
        /// </summary>
        private void Start()
        {
            if (Authorization.AuthorizationController.Instance.IsAuthorized)
            {
                GetStudiesOnAuth(true, true);
                return;
            }

            Statistics.statistics.OnUsernameChecked += GetStudiesOnAuth;
        }

        /// <summary>
        /// Studies are requested only when both authorization and internet are reported; the
        /// response callback does nothing with the data.
        /// </summary>
        private void GetStudiesOnAuth(bool auth, bool internet)
        {
            if (auth && internet)
                MainStudyRepository.Instance.GetAllStudies((studyResponseData) => { });
        }

        /// <summary>
        /// A first click activates the tab; clicking it again while active only recomputes the
        /// offset, passing false in demo mode.
        /// </summary>
        public void OpenToolsTab()
        {
            if (!toolsMainTabContent.IsTabActive())
            {
                ChangeStateOfTabContent(MainTabButtonsType.Tools);
                return;
            }

            var result = !CanvasCL.Mode.Resolve(ModeCheck.IsDemo);
            ToolsTabController.Instance.UpdateWorkPanelOffset(result);
        }

        /// <summary>
        /// Same pattern as the tools tab, but the repeat click always passes true and ignores demo
        /// mode.
        /// </summary>
        public void OpenTemplatesTab()
        {
            if (!templatesMainTabContent.IsTabActive())
            {
                ChangeStateOfTabContent(MainTabButtonsType.Templates);
                return;
            }

            TemplatesTabController.Instance.UpdateWorkPanelOffset(true);
        }

        protected override void ChangeStateOfTabContent(MainTabButtonsType filterButtonType)
        {
            // Defaults mean a failed switch resets the offset, while a tab that never sets a
            // height applies an offset of 0.
            var result = false;
            var workPanelOffsetBy = 0f;
            switch (filterButtonType)
            {
                case MainTabButtonsType.Device:
                    result = SetTabStateAndTurnOffOthers(deviceMainTabContent);
                    if (result)
                    {
                        DeviceTabController.Instance.UpdateGroupList();
                        workPanelOffsetBy = DeviceTabController.Instance.GetContentRectHeight();
                        // Even after a successful switch, demo mode turns result false so the
                        // offset is reset rather than applied.
                        result = !CanvasCL.Mode.Resolve(ModeCheck.IsDemo);
                    }
                    break;
                case MainTabButtonsType.Tools:
                    result = SetTabStateAndTurnOffOthers(toolsMainTabContent);
                    if (result)
                    {
                        ToolsTabController.Instance.UpdateTabState();
                        workPanelOffsetBy = ToolsTabController.Instance.GetContentRectHeight();
                        result = !CanvasCL.Mode.Resolve(ModeCheck.IsDemo);
                    }
                    break;
                case MainTabButtonsType.Templates:
                    // No demo check here: a templates content height of 120 is applied as an
                    // offset of 120 in any mode.
                    result = SetTabStateAndTurnOffOthers(templatesMainTabContent);
                    if (result)
                    {
                        TemplatesTabController.Instance.UpdateUnitsOfGroupList();
                        workPanelOffsetBy = TemplatesTabController.Instance.GetContentRectHeight();
                    }
                    break;
                case MainTabButtonsType.Research:
                    // The research tab leaves workPanelOffsetBy at 0, so a successful switch calls
                    // the update with 0 instead of resetting.
                    result = SetTabStateAndTurnOffOthers(studiesMainTab);
                    if (result)
                        StudiesTabControllerAtWorkPanel.Instance.UpdateGroupList();
                    break;
                case MainTabButtonsType.Maquette:
                    result = SetTabStateAndTurnOffOthers(maquettesMainTabContent);
                    if (result)
                    {
                        MaquetteTabController.Instance.UpdateUnitsOfGroupList();
                        workPanelOffsetBy = MaquetteTabController.Instance.GetContentRectHeight();
                        result = !CanvasCL.Mode.Resolve(ModeCheck.IsDemo);
                    }
                    break;
            }

            if (result)
                workPanelHeightOffseter.UpdateWorkPanelHeightOffset(workPanelOffsetBy);
            else
                workPanelHeightOffseter.ResetWorkPanelHeightOffset();
        }
    }
}
