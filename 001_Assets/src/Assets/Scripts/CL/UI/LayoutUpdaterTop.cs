/*
 * Switches a layout group's top padding between a pressed value and a default value.
 */
namespace Assets.Scripts.CL.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    public class LayoutUpdaterTop : ButtonUpdater
    {
        [SerializeField]
        private LayoutGroup layoutGroup;

        [SerializeField]
        private int defaultPadding = 0;

        [SerializeField]
        private int pressedPadding;

        public override void UpdateButtonState(bool isActive)
        {
            // With the defaults, both states give 0 until pressedPadding is set in the inspector.
            layoutGroup.padding.top = isActive ? pressedPadding : defaultPadding;
        }
    }
}
