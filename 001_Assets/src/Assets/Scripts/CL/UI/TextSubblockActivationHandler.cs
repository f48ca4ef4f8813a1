/*
 * A toolbar activation handler that, when asked to select the block, hands the toolbar a single
 * text editor binder.
 */
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class TextSubblockActivationHandler : ToolbarActivationHandler
    {
        [SerializeField] private TextEditorBinder textEditorBinder;

        protected override void SelectBlockOnToolbar()
        {
            ToolsTabController.Instance.SelectBlock(new IBinderRealisator[] { textEditorBinder });
        }
    }
}
