namespace Assets.Scripts.CL.UI
{
    using System;
    using global::CL.UI;
    using UnityEngine;

    public class ColorComponentConfiguration : MonoBehaviour
    {
        public event Action<Color> OnColorChose = color => { };

        [SerializeField]
        private ColorHolder[] colorHolders;

        private void Awake()
        {
            foreach (var holder in colorHolders)
            {
                // This subscribes the delegate OnColorChose holds at Awake. Handlers added to
                // OnColorChose later are not reached from the holders.
                holder.OnColorHolderClick += OnColorChose;
            }
        }

        public void SetStateToColorHolders(bool state)
        {
            gameObject.SetActive(state);
        }

        private void OnDestroy()
        {
            foreach (var holder in colorHolders)
            {
                // Unsubscribes on destroy so the holders keep no reference to this component.
                holder.OnColorHolderClick -= OnColorChose;
            }
        }
    }
}
