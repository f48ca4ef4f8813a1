/*
 * Collects clicks from its color holders and raises the chosen color again through one
 * OnColorChose event.
 */
namespace Assets.Scripts.CL.UI
{
    using System;
    using global::CL.UI;
    using UnityEngine;

    public class ColorComponentConfiguration : MonoBehaviour
    {
        /// <summary>
        /// Starts with a no-op handler, so it can be raised without a null check.
        /// </summary>
        public event Action<Color> OnColorChose = color => { };

        [SerializeField]
        private ColorHolder[] colorHolders;

        private void Awake()
        {
            foreach (var holder in colorHolders)
            {
                // This subscribes a forwarding method, so handlers added to OnColorChose
                // later are also reached from the holders.
                holder.OnColorHolderClick += HandleColorHolderClick;
            }
        }

        private void HandleColorHolderClick(Color color)
        {
            OnColorChose(color);
        }

        public void SetStateToColorHolders(bool state)
        {
            // Shows or hides the whole panel, holders included.
            gameObject.SetActive(state);
        }

        private void OnDestroy()
        {
            // Unsubscribes from each holder so none keeps a reference to this destroyed component.
            foreach (var holder in colorHolders)
            {
                holder.OnColorHolderClick -= HandleColorHolderClick;
            }
        }
    }
}
