using UnityEngine;

namespace CL.UI
{
    /// <summary>
    /// Moves the top edge of the work panel down by the height of the open tab's content, so the
    /// tab does not cover the canvas; reset brings the panel back to its height from the scene.
    /// </summary>
    public class WorkPanelHeightOffseter : MonoBehaviour
    {
        [SerializeField] private RectTransform workPanel;

        private Vector2 defaultOffsetMax;
        private bool defaultOffsetRead;

        private void Awake()
        {
            ReadDefaultOffset();
        }

        public void UpdateWorkPanelHeightOffset(float offset)
        {
            ReadDefaultOffset();
            workPanel.offsetMax = new Vector2(defaultOffsetMax.x, defaultOffsetMax.y - offset);
        }

        public void ResetWorkPanelHeightOffset()
        {
            ReadDefaultOffset();
            workPanel.offsetMax = defaultOffsetMax;
        }

        private void ReadDefaultOffset()
        {
            if (defaultOffsetRead)
            {
                return;
            }

            defaultOffsetMax = workPanel.offsetMax;
            defaultOffsetRead = true;
        }
    }
}
