/*
 * Toolbar handler that selects its widget's binder on the tools tab when activated.
 */
using Assets.Scripts.CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class WidgetActivationHandler : ToolbarActivationHandler
    {
        [SerializeField] private WidgetBinder widgetBinder;

        protected override void SelectBlockOnToolbar()
        {
            ToolsTabController.Instance.SelectBlock(widgetBinder);
        }
    }
}
