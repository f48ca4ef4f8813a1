/*
 * An empty state subclass that inherits all scheduling from MainThreadInvokerState.
 */
using UnityEngine;

public class TeamCityMainThreadInvokerState : MainThreadInvokerState
{
    
}
