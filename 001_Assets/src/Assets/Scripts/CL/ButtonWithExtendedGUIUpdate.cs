/*
 * Wraps a Unity Button together with a list of updaters that restyle it. SetStateToButton records
 * the state in ButtonState and forwards it to each updater in list order. Null entries are logged
 * with the object's name and skipped, so one missing inspector reference does not stop the
 * remaining updaters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class ButtonWithExtendedGUIUpdate : MonoBehaviour
    {
        [SerializeField] private Button tabButton;
        [SerializeField] protected List<ButtonUpdater> tabButtonUpdaters;

        public bool ButtonState { get; private set; }
        
        /// <summary>
        /// Clears every existing listener first, so repeated calls leave exactly one click handler
        /// on the button.
        /// </summary>
        public void RemoveAllAndAddNewListener(UnityAction listener)
        {
            tabButton.onClick.RemoveAllListeners();
            tabButton.onClick.AddListener(listener);
        }

        public Sprite GetSprite()
        {
            return tabButton.image.sprite;
        }

        public void SetSprite(Sprite sprite)
        {
            tabButton.image.sprite = sprite;
        }

        public void SetInteractivityState(bool state)
        {
            tabButton.interactable = state;
        }

        public void SetGameObjectState(bool state)
        {
            gameObject.SetActive(state);
        }
        
        public void SetStateToButton(bool isActive)
        {
            ButtonState = isActive;
            foreach (var tabButtonUpdater in tabButtonUpdaters)
            {
                if (tabButtonUpdater != null)
                {
                    tabButtonUpdater.UpdateButtonState(isActive);
                }
                else
                {
                    Debug.LogError("TabButtonUpdater is null! and his name is: " + gameObject.name);
                }
            }
        }
    }
}
