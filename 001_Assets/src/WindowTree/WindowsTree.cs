/*
 * Turns the window helpers of a scene container into a tree keyed by window type, with each node
 * carrying show and hide events. It also keeps a stack of visited windows for back navigation.
 * Window equality and hashing use only Type, so a fresh Window cast from an enum value finds the
 * stored node in Nodes. Building creates every node first and links parents afterwards. Pushing
 * copies a node's events together with per-visit data, and popping or peeking an empty stack
 * yields the root.
 */
using Assets.Scripts.CL;
using ClosureTree;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

namespace WindowTree
{
    public class WindowsTree : Tree<WindowsTree.Window>
    {
        #region String Constants

        /// <summary>
        /// Localization keys for the back button tooltip, resolved through GetLocalization.
        /// </summary>
        private const string START_WINDOW = "interface_label_516";
        private const string DECK_WINDOW = "interface_label_510";
        private const string THEME_WINDOW = "interface_label_511";
        private const string VIEW_WINDOW = "interface_label_513";
        private const string PLEER_WINDOW = "interface_label_512";
        private const string SAVE_WINDOW = "interface_label_514";
        private const string SEARCH_WINDOW = "interface_label_515";
        private const string CLASSES_MANAGER_WINDOW = "interface_label_599";

        #endregion

        /// <summary>
        /// Serves as both lookup key and payload: Type identifies the window, Data is the argument
        /// CallShowAction and CallHideAction hand to the events.
        /// </summary>
        public class Window
        {
            public CardsAppSchoolController.Windows Type;
            public object Data;

            public UnityEvent<object> ShowAction = new UnityEvent<object>();
            public UnityEvent<object> HideAction = new UnityEvent<object>();

            public void CallShowAction()
            {
                ShowAction.Invoke(Data);
            }

            public void CallHideAction()
            {
                HideAction.Invoke(Data);
            }

            public override string ToString()
            {
                return Type.ToString();
            }

            /// <summary>
            /// Hash and equality depend on Type alone and ignore Data and the events, so two
            /// Windows of the same type are the same key.
            /// </summary>
            public override int GetHashCode()
            {
                return ((int)Type).GetHashCode();
            }

            public override bool Equals(object obj)
            {
                if (obj == null || !(obj is Window))
                {
                    return false;
                }

                return Type == (obj as Window).Type;
            }

            /// <summary>
            /// Builds a key-only Window with null data and fresh empty events, used to index Nodes.
            /// </summary>
            public static explicit operator Window(CardsAppSchoolController.Windows window)
            {
                return new Window()
                {
                    Type = window,
                };
            }

            public static implicit operator CardsAppSchoolController.Windows(Window window)
            {
                return window.Type;
            }
        }

        /// <summary>
        /// Navigation history; each entry shares its node's events but carries its own data.
        /// </summary>
        private Stack<Window> windowsWay = new Stack<Window>();

        public WindowsTree(WindowsTreeHelpersContainer widowsContainer)
        {
            InitTree(widowsContainer);
        }

        private void InitTree(WindowsTreeHelpersContainer widowsContainer)
        {
            BuildTree(widowsContainer);
        }

        private void BuildTree(WindowsTreeHelpersContainer widowsContainer)
        {
            // Copied into a mutable list so the root helper can be removed from it.
            var windows = new List<IWindowsTreeHelper>(widowsContainer.WindowHelpers);

            var root = widowsContainer.Root;

            // Every node exists before any parent link is made, so helpers may be listed in any
            // order.
            foreach (var window in windows)
            {
                CreateNode(window);
            }

            // The root is left out of the linking pass because it has no parent to attach to.
            Root = Nodes[(Window)root.Type];
            windows.Remove(root);

            foreach (var window in windows)
            {
                SetParentNode(window.Type, window.Parent);
            }
        }

        private void CreateNode(IWindowsTreeHelper windowHelper)
        {
            var window = new Window()
            {
                Type = windowHelper.Type,
                Data = null
            };

            SetArgumentAction(ref window.ShowAction, windowHelper.ShowWindowEvent);
            SetArgumentAction(ref window.HideAction, windowHelper.HideWindowEvent);

            GetOrAddNode(window);
        }

        /// <summary>
        /// Устанавливает аргумент в событие. Если событие не явялется "динамическим", то присвоит ссылку без установки аргумента.
        /// </summary>
        /// <param name="target">событие в которое будет установлен аргумент</param>
        /// <param name="helper">"контейнер события"</param>
        private void SetArgumentAction(ref UnityEvent<object> target, EventContainer helper)
        {
            // In the non-dynamic branch the node's event is the helper's own event object, so
            // listeners added to either one later are shared.
            if (helper.HasDynamicArgument)
            {
                SetArgumentDynamicAction(ref target, helper.Event);
            }
            else
            {
                target = helper.Event;
            }
        }

        /// <summary>
        /// Установит полученный аргумент вместе со всеми произошедшими действиями с событиями
        /// </summary>
        /// <param name="target">событие в которое будет установлен аргумент</param>
        /// <param name="helper">контейнер "динамического события"</param>
        private void SetArgumentDynamicAction(ref UnityEvent<object> target, UnityEvent<object> helper)
        {
            // Only the persistent listeners set in the Inspector are rebuilt. Each must be a
            // public instance method taking one string; otherwise GetMethod returns null and that
            // listener fails when the event fires.
            target = new UnityEvent<object>();

            var persistentEventCount = helper.GetPersistentEventCount();

            for (var i = 0; i < persistentEventCount; i++)
            {
                var targetObject = helper.GetPersistentTarget(i);
                var methodName = helper.GetPersistentMethodName(i);

                var targetMethodInfo = targetObject.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public, null, CallingConventions.Any, new[] { typeof(string) }, null);

                // targetObject and targetMethodInfo are declared inside the loop, so each listener
                // captures its own pair.
                target.AddListener(arg =>
                {
                    // The runtime argument replaces any Inspector-set argument and is passed as
                    // the string parameter, so the object given to the event must be a string or
                    // null or the reflective call throws.
                    targetMethodInfo.Invoke(targetObject, new[] { arg });
                });
            }
        }

        private void SetParentNode(CardsAppSchoolController.Windows child, CardsAppSchoolController.Windows parent)
        {
            var childNode = Nodes[(Window)child];
            var parentNode = Nodes[(Window)parent];

            // Links both ways: the parent lists the child under its Window key, and the child
            // points back to the parent.
            parentNode.Children.Add(childNode.Data, childNode);
            childNode.SetParent(parentNode);
        }

        public void CallActionShowWindow(CardsAppSchoolController.Windows target, object data)
        {
            // Invokes with the data passed in, not with any Data stored on the node.
            Nodes[(Window)target]?.Data.ShowAction.Invoke(data);
        }

        public void CallActionHideWindow(CardsAppSchoolController.Windows target, object data)
        {
            Nodes[(Window)target]?.Data.HideAction.Invoke(data);
        }

        public CardsAppSchoolController.Windows GetWindowParent(CardsAppSchoolController.Windows child)
        {
            // The root maps to itself; any other window yields its parent's type through the
            // implicit conversion back to the enum.
            return child != Root.Data ? (CardsAppSchoolController.Windows)Nodes[(Window)child].Parent.Data : child;
        }

        public string GetBackButtonToolTipText()
        {
            var windowName = "";
            var additionalText = "";

            // Names the window the back button leads to: the top of the navigation stack, or the
            // root when the stack is empty.
            switch (PeekWindowWay().Type)
            {
                case CardsAppSchoolController.Windows.StartWindow:
                    windowName = START_WINDOW;
                    break;
                case CardsAppSchoolController.Windows.DecksWindow:
                    windowName = DECK_WINDOW;
                    break;
                case CardsAppSchoolController.Windows.ThemesWindow:
                    windowName = THEME_WINDOW;
                    // For the themes window, the current theme's localized name is appended in
                    // guillemets when a theme is set.
                    if (!string.IsNullOrEmpty(ThemeViewSchoolController.Instance.CurrentTheme))
                    {
                        additionalText = " «" + TagRepository.Instance.DeckSounds[ThemeViewSchoolController.Instance.CurrentTheme].GetLocalization() + "»";
                    }
                    break;
                case CardsAppSchoolController.Windows.CurrentLessonWindow:
                    windowName = VIEW_WINDOW;
                    break;
                case CardsAppSchoolController.Windows.PlayerWindow:
                    windowName = PLEER_WINDOW;
                    break;
                case CardsAppSchoolController.Windows.SaveLessonWindow:
                    windowName = SAVE_WINDOW;
                    break;
                case CardsAppSchoolController.Windows.SearchLessonsWindow:
                    windowName = SEARCH_WINDOW;
                    break;
                case CardsAppSchoolController.Windows.ClassesManagerWindow:
                    windowName = CLASSES_MANAGER_WINDOW;
                    break;
            }

            return "interface_label_509".GetLocalization() + " " + windowName.GetLocalization() + additionalText;
        }

        public void PushWindowWay(CardsAppSchoolController.Windows target, object data)
        {
            // The pushed entry reuses the node's event objects, so it fires the same listeners but
            // with the data given here.
            var node = Nodes[(Window)target].Data;

            var window = new Window()
            {
                Type = target,
                Data = data,
                ShowAction = node.ShowAction,
                HideAction = node.HideAction
            };

            windowsWay.Push(window);
        }

        public Window PopWindowWay()
        {
            // An empty stack returns the root without changing the stack, so going back past the
            // start stays on the root.
            return windowsWay.Count > 0 ? windowsWay.Pop() : Root.Data;
        }

        public Window PeekWindowWay()
        {
            return windowsWay.Count > 0 ? windowsWay.Peek() : Root.Data;
        }
    }
}
