/*
 * Base for list elements that forward their button's click to an abstract OnClick.
 */
namespace Assets.Scripts.CL.UI
{
    using Assets.Scripts.CL.ListViews;
    using UnityEngine;
    using UnityEngine.UI;

    public abstract class ClickableViewElementGUI<T> : ListViews.ViewElementGUI<T> where T : class
    {
        [SerializeField]
        protected Button button;

        [SerializeField]
        private ButtonWithExtendedGUIUpdate buttonWithExtendedGUIUpdate;

        public abstract void OnClick();

        protected override void UpdateGUI()
        {
            // Clearing first keeps repeated GUI updates from stacking OnClick handlers on the same
            // button.
            button.onClick.RemoveAllListeners();

            button.onClick.AddListener(OnClick);
        }

        public void SetStateOfActiveness(bool state)
        {
            // The extended updater is optional; when it is unset this does nothing.
            buttonWithExtendedGUIUpdate?.SetStateToButton(state);
        }
    }
}
