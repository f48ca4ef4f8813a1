/*
 * Runs the enter window's tabs and keeps one instance reachable through Instance. On Awake it
 * settles the instance, runs the base setup, opens the window and selects the laboratory tab.
 * Later calls open or close the window and raise the matching events. Each tab type maps to one of
 * five serialized holders.
 */
namespace Assets.Scripts.CL.UI
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class EnterWindowTabsManager : TabsManager<EnterWindowTabButtonsClickHolder, EnterWindowTabButtonsType>
    {
        /// <summary>
        /// Set in Awake; a later copy replaces it only when PreloaderContent.outOfAccount is true.
        /// </summary>
        public static EnterWindowTabsManager Instance { get; private set; }

        [SerializeField]
        private GameObject enterWindow;

        [SerializeField]
        EnterWindowTabButtonsClickHolder laboratoryModeButton;

        [SerializeField]
        EnterWindowTabButtonsClickHolder projectWorkButton;

        [SerializeField]
        EnterWindowTabButtonsClickHolder pupilsReportsButton;

        [SerializeField]
        EnterWindowTabButtonsClickHolder demoModeButton;

        [SerializeField]
        EnterWindowTabButtonsClickHolder helpButton;

        /// <summary>
        /// Both start with a no-op handler, so they can be raised without a null check.
        /// </summary>
        public event Action OnEnterWindowOpened = () => { };
        public event Action OnEnterWindowClosed = () => { };

        protected override void Awake()
        {
            // The first instance registers itself. A later one is destroyed and skips all setup
            // unless outOfAccount is set; in that case it takes over Instance and runs the full
            // setup.
            if (Instance == null)
            {
                Instance = this;
            }
            else if (!PreloaderContent.outOfAccount)
            {
                Destroy(gameObject);
                return;
            }
            else
            {
                Instance = this;
            }
            // The base setup runs before the window opens and the default tab is chosen.
            base.Awake();
            OpenEnterWindow();
            ChangeStateOfTabContent(EnterWindowTabButtonsType.LaboratoryMode);
        }

        public void StartCreatingNewStudy()
        {
            CloseEnterWindow();
            // The window is closed before the new cell field starts in edit mode.
            CanvasCL.Instance.StartNewCellFieldInEditMode();
        }

        public void OpenEnterWindow()
        {
            enterWindow.SetActive(true);
            OnEnterWindowOpened();
        }

        public void CloseEnterWindow()
        {
            enterWindow.SetActive(false);
            OnEnterWindowClosed();
        }

        protected override void ChangeStateOfTabContent(EnterWindowTabButtonsType filterButtonType)
        {
            switch (filterButtonType)
            {
                case EnterWindowTabButtonsType.LaboratoryMode:
                    {
                        SetTabStateAndTurnOffOthers(laboratoryModeButton);
                        break;
                    }
                case EnterWindowTabButtonsType.ProjectWorkMode:
                    {
                        SetTabStateAndTurnOffOthers(projectWorkButton);
                        break;
                    }
                case EnterWindowTabButtonsType.PupilsReports:
                    {
                        SetTabStateAndTurnOffOthers(pupilsReportsButton);
                        break;
                    }
                case EnterWindowTabButtonsType.DemoMode:
                    {
                        SetTabStateAndTurnOffOthers(demoModeButton);
                        break;
                    }
                case EnterWindowTabButtonsType.Help:
                    {
                        SetTabStateAndTurnOffOthers(helpButton);
                        break;
                    }
                // Unlisted tab types change nothing.
                default:
                    break;
            }
        }

        protected override void InitTabHoldersList()
        {
            // Rebuilds the holder list from the five serialized buttons each time it is called.
            tabsButtonHolders = new List<EnterWindowTabButtonsClickHolder>
            {
                laboratoryModeButton,
                projectWorkButton,
                pupilsReportsButton,
                demoModeButton,
                helpButton
            };
        }
    }
}
