/*
 * Names one input event kind and three output kinds: log, error and exit.
 */
using UnityEngine;

namespace IL2CPP.Process.Shared
{
    public enum EventType
    {
        INPUT,
        OUTPUT_LOG,
        OUTPUT_ERROR,
        OUTPUT_EXIT
    }
}
