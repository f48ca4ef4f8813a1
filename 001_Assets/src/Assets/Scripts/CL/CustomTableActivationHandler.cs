/*
 * When the toolbar activates this handler, it selects the serialized custom table binder in the
 * tools tab.
 */
using Assets.Scripts.CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class CustomTableActivationHandler : ToolbarActivationHandler
    {
        [SerializeField] CustomTableBinder customTableBinder;
        protected override void SelectBlockOnToolbar()
        {
            ToolsTabController.Instance.SelectBlock(customTableBinder);
        }
    }
}
