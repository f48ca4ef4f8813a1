/*
 * Switches a layout group's right padding between a pressed value and a default value.
 */
namespace Assets.Scripts.CL.UI
{
    using UnityEngine;
    using UnityEngine.Serialization;
    using UnityEngine.UI;

    public class LayoutUpdaterRight : ButtonUpdater
    {
        [SerializeField]
        private LayoutGroup layoutGroup;

        /// <summary>
        /// Keeps values saved under the old constant-style field names when the asset is loaded.
        /// </summary>
        [FormerlySerializedAs("DEFAULT_PADDING")]
        [SerializeField]
        private int defaultPadding = 2;

        [FormerlySerializedAs("PRESSED_PADDING")]
        [SerializeField]
        private int pressedPadding = 0;

        public override void UpdateButtonState(bool isActive)
        {
            // With the defaults, active gives 0 and inactive gives 2.
            layoutGroup.padding.right = isActive ? pressedPadding : defaultPadding;
        }
    }
}
