using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    /// <summary>
    /// Tab of a TabsManager: its buttons raise OnTabButtonClick with the tab type, and the tab
    /// shows its content objects while it is active.
    /// </summary>
    public abstract class TabButtonsClickHolder<T> : ButtonWithType<T> where T : Enum
    {
        [SerializeField] private List<GameObject> tabContents = new List<GameObject>();
        /// <summary>
        /// A click on the active tab closes it (work panel tabs); otherwise the active tab refuses
        /// to activate again.
        /// </summary>
        [SerializeField] private bool closeOnRepeatedClick;

        private bool isTabActive;

        public bool IsTabActive()
        {
            return isTabActive;
        }

        public void SetStateToTab(bool state)
        {
            isTabActive = state;
            SetStateToButton(state);
            foreach (var tabContent in tabContents)
            {
                if (tabContent != null)
                {
                    tabContent.SetActive(state);
                }
            }
        }

        /// <summary>
        /// Returns true when the tab became active; false when it was active already.
        /// </summary>
        public bool TryActivateTab()
        {
            if (isTabActive)
            {
                if (closeOnRepeatedClick)
                {
                    SetStateToTab(false);
                }
                return false;
            }

            SetStateToTab(true);
            return true;
        }
    }
}
