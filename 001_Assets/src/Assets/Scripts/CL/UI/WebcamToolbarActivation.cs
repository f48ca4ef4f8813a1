/*
 * A toolbar activation handler that, when asked to select the block, hands the toolbar a single
 * webcam widget binder.
 */
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class WebcamToolbarActivation : ToolbarActivationHandler
    {
        [SerializeField] private WebcamWidgetBinder webcamWidgetBinder;

        protected override void SelectBlockOnToolbar()
        {
            ToolsTabController.Instance.SelectBlock(new IBinderRealisator[] { webcamWidgetBinder });
        }
    }
}
