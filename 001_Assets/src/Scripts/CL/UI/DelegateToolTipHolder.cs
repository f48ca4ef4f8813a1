/*
 * Supplies tooltip text from a delegate given through LinkToolTip, and invokes it each time the
 * text is read.
 */
using System;
using UnityEngine;

namespace Scripts.CL.UI
{
    public class DelegateToolTipHolder : ToolTipBase
    {
        
        private Func<string> tooltip;
        protected override string CurrentToolTipText => tooltip.Invoke();

        public void LinkToolTip(Func<string> tooltip)
        {
            this.tooltip = tooltip;
        }
    }
}
