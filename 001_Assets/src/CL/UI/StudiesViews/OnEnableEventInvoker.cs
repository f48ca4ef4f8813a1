/*
 * Runs the action passed to Init every time the component is enabled. Before Init it runs an empty
 * action, and a later Init replaces the earlier action.
 */
using System;
using UnityEngine;

namespace CL.UI.StudiesViews
{
    public class OnEnableEventInvoker : MonoBehaviour
    {
        private Action onEnableAction = () => { };

        public void Init(Action onEnableAction)
        {
            this.onEnableAction = onEnableAction;
        }

        private void OnEnable()
        {
            onEnableAction();
        }
    }
}
