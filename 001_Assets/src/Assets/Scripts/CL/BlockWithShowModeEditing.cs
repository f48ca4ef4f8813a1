/*
 * Shows the editing view given to InitShowModeView only while the canvas is in edit mode and the
 * block itself is shown. InitShowModeView must run before activation, since activation uses that
 * view directly.
 */
using UnityEngine;
using Assets.Scripts.CL;

namespace Assets.Scripts.CL
{
    public abstract class BlockWithShowModeEditing : Block
    {
        Assets.Scripts.CL.UI.ShowModeEditingView showModeEditingView;
        public void InitShowModeView(Assets.Scripts.CL.UI.ShowModeEditingView showModeEditingView)
        {
            this.showModeEditingView = showModeEditingView;
        }
        protected override void SetObjectStatesOnActivation(bool show)
        {
            base.SetObjectStatesOnActivation(show);
            bool showState = CanvasCL.Mode.Resolve(ModeCheck.IsEdit) && show;
            showModeEditingView.gameObject.SetActive(showState);
        }
    }
}
