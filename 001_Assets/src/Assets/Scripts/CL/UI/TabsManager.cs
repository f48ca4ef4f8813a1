/*
 * Coordinates a set of tab buttons. Awake has the subclass build tabsButtonHolders, then
 * subscribes ChangeStateOfTabContent to every holder's click event. SetTabStateAndTurnOffOthers
 * activates one holder, logs an open-tab event and switches every other holder off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public abstract class TabsManager<T, M> : MonoBehaviour where T : TabButtonsClickHolder<M>
        where M : Enum
    {
        protected List<T> tabsButtonHolders;
        
        private const string EVENT_LOCATION = "TabsManager";
        

        protected abstract void InitTabHoldersList();
        protected abstract void ChangeStateOfTabContent(M filterButtonType);


        public void TurnOffAllTabs()
        {
            foreach (var holder in tabsButtonHolders)
            {
                holder.SetStateToTab(false);
            }
        }
        
        protected virtual void Awake()
        {
            // The list must exist before SubscribeToHolders walks it, so subclasses fill it in
            // InitTabHoldersList.
            InitTabHoldersList();
            SubscribeToHolders();
        }

        private void SubscribeToHolders()
        {
            foreach (var holder in tabsButtonHolders)
            {
                holder.OnTabButtonClick += ChangeStateOfTabContent;
            }
        }

        protected bool SetTabStateAndTurnOffOthers(T mainTabContent)
        {
            // A refused activation leaves every tab as it was and logs nothing.
            if (!mainTabContent.TryActivateTab())
            {
                return false;
            }

            SendEvent(UserEventType.EventType.OpenTab, $"Open: {mainTabContent} tab");
            TurnOffAllTabsExceptChangedTab(mainTabContent);
            return true;
        }

        private void TurnOffAllTabsExceptChangedTab(T changedMainTabContent)
        {
            foreach (var holder in tabsButtonHolders)
            {
                // Holders are compared by reference, so only the holder passed in stays on.
                if (holder != changedMainTabContent)
                {
                    holder.SetStateToTab(false);
                }
            }
        }
        
        private void SendEvent(UserEventType.EventType eventType, string details)
        {
            EventProcessor.Instance.AddEvent(eventType, EVENT_LOCATION, new EventDetails(details));
        }
    }
}
