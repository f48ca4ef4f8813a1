/*
 * Rearranges the panel anchors for the canvas mode. In Tablet mode the middle panel is shown, and
 * the bottom panel and widget canvas reach up to the middle panel's lower edge. In any other mode
 * the middle panel is hidden, the bottom panel's top moves to the border's top and its bottom
 * rises by the middle panel's height. Awake records the bottom panel's original anchorMin.y, the
 * baseline for both branches, so OnModeSet must run after Awake.
 */
using static Assets.Scripts.CL.CanvasCL;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class TopPanelUpdater : MonoBehaviour
    {
        [SerializeField] private RectTransform borderRect;
        [SerializeField] private RectTransform middlePanelRect;
        [SerializeField] private RectTransform bottomPanelRect;
        [SerializeField] private RectTransform widgetCanvasRect;

        private float defaultMinAnchorValueForBottomPanel;

        private void Awake()
        {
            defaultMinAnchorValueForBottomPanel = bottomPanelRect.anchorMin.y;
        }

        public void OnModeSet(Mode mode)
        {
            if (mode == Mode.Tablet)
            {
                middlePanelRect.gameObject.SetActive(true);

                bottomPanelRect.anchorMax = new Vector2(bottomPanelRect.anchorMax.x, middlePanelRect.anchorMin.y);
                // Zero offsets make each edge sit exactly on its anchor after the anchors move.
                bottomPanelRect.offsetMax = Vector2.zero;

                bottomPanelRect.anchorMin = new Vector2(bottomPanelRect.anchorMin.x, defaultMinAnchorValueForBottomPanel);
                bottomPanelRect.offsetMin = Vector2.zero;

                widgetCanvasRect.anchorMax = new Vector2(widgetCanvasRect.anchorMax.x, middlePanelRect.anchorMin.y);
                widgetCanvasRect.offsetMax = Vector2.zero;
            }
            else
            {
                bottomPanelRect.anchorMax = new Vector2(bottomPanelRect.anchorMax.x, borderRect.anchorMax.y);
                bottomPanelRect.offsetMax = Vector2.zero;

                // The two border terms cancel, so diff is the middle panel's anchor height. For
                // example, a middle panel anchored at 0.8 to 0.9 lifts the bottom panel's lower
                // anchor from a baseline of 0.0 to 0.1.
                var diff = middlePanelRect.anchorMax.y - middlePanelRect.anchorMin.y + borderRect.anchorMax.y - borderRect.anchorMax.y;
                bottomPanelRect.anchorMin = new Vector2(bottomPanelRect.anchorMin.x, defaultMinAnchorValueForBottomPanel + diff);
                bottomPanelRect.offsetMin = Vector2.zero;

                widgetCanvasRect.anchorMax = new Vector2(widgetCanvasRect.anchorMax.x, middlePanelRect.anchorMax.y);
                widgetCanvasRect.offsetMax = Vector2.zero;
                // The middle panel is hidden only after its anchors have been read for the layout
                // above.
                middlePanelRect.gameObject.SetActive(false);
            }
        
        }
    }
}
