/*
 * Groups several extended buttons under one enum value and raises OnTabButtonClick with that value
 * when any of them is clicked. Awake replaces each button's click listeners. The batch methods
 * apply interactivity or pressed state to every button in the list at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public abstract class ButtonWithType<T> : MonoBehaviour where T : Enum
    {
        [SerializeField] protected List<ButtonWithExtendedGUIUpdate> tabButtons;
        [SerializeField] private T tabButtonsType;

        public T GetTypeOfHolder()
        {
            return tabButtonsType;
        }

        protected virtual void Awake()
        {
            foreach (var tabButton in tabButtons)
            {
                // The lambda reads the serialized type field at click time and raises the event
                // with it.
                tabButton.RemoveAllAndAddNewListener(() => OnTabButtonClick(tabButtonsType));
            }
        }

        public void SetInteractivityState(bool state)
        {
            foreach (var tabButton in tabButtons)
            {
                tabButton.SetInteractivityState(state);
            }
        }

        public void SetStateToButton(bool isOpened)
        {
            foreach (var tabButton in tabButtons)
            {
                tabButton.SetStateToButton(isOpened);
            }
        }
        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check even when nothing
        /// has subscribed.
        /// </summary>
        public event Action<T> OnTabButtonClick = a => {};
    }
}
