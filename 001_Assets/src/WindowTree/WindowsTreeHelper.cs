using System;
using UnityEngine;
using UnityEngine.Events;
using static CardsAppSchoolController;

namespace WindowTree
{
    /// <summary>
    /// Inspector description of one window: its type, parent type, root flag and the show/hide
    /// events the tree binds.
    /// </summary>
    public class WindowsTreeHelper : MonoBehaviour, IWindowsTreeHelper
    {
        /// <summary>
        /// Является ли окно - root окном. Значение устанавливается в Unity Inspector
        /// </summary>
        [SerializeField] private bool isRoot = false;

        /// <summary>
        /// Тип окна. Значения устанавливается в Unity Inspector
        /// </summary>
        [SerializeField] private Windows type = Windows.None;

        /// <summary>
        /// Тип родительского окна. Значения устанавливается в Unity Inspector
        /// </summary>
        [SerializeField] private Windows parent = Windows.None;

        /// <summary>
        /// Событие, которое будет вызвано при показе окна. Значения устанавливается в Unity Inspector
        /// </summary>
        [SerializeField] private EventContainer showWindowEvent;

        /// <summary>
        /// Событие, которое будет вызвано при закрытии окна. Значения устанавливается в Unity Inspector
        /// </summary>
        [SerializeField] private EventContainer hideWindowEvent;

        public bool IsRoot { get { return isRoot; } }

        public Windows Type { get { return type; } }

        public Windows Parent { get { return parent; } }

        public EventContainer ShowWindowEvent { get { return showWindowEvent; } }

        public EventContainer HideWindowEvent { get { return hideWindowEvent; } }
    }
}
