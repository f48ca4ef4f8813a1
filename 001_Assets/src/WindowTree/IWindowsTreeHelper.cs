/*
 * Describes a node in a window tree: a root flag, its own and its parent Windows values, and show
 * and hide events, each wrapped in an EventContainer that pairs a UnityEvent<object> with a
 * HasDynamicArgument flag.
 */
using static CardsAppSchoolController;
using UnityEngine.Events;

namespace WindowTree
{
    [System.Serializable]
    public struct EventContainer
    {
        public bool                  HasDynamicArgument;
        public UnityEvent<object> Event;
    }

    public interface IWindowsTreeHelper
    {
        public bool IsRoot       { get; }
        public Windows Type       { get; }
        public Windows Parent     { get; }
        public EventContainer ShowWindowEvent { get; }
        public EventContainer HideWindowEvent { get; }
    }
}
