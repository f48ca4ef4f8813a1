/*
 * Overrides toolbar block selection so ToolsTabController selects only the serialized widget
 * binder, passed as a one-element array.
 */
using Assets.Scripts.CL.UI;
using UnityEngine;


namespace Assets.Scripts.CL
{
    public class EndPageActivationHandler : ToolbarActivationHandler
    {
        [SerializeField]
        private WidgetBinder widgetBinder;

        protected override void SelectBlockOnToolbar()
        {
            ToolsTabController.Instance.SelectBlock(new IBinderRealisator[] { widgetBinder });
        }
    }
}
