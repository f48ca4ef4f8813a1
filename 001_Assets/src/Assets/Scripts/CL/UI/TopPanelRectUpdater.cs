/*
 * Repositions layout panels when the canvas mode changes, by moving rect anchors and zeroing
 * offsets so each edge sits exactly on its anchor. Every handled mode places the widget canvas's
 * top against another panel. Demo, Edit and Play also move the left edges of some of the tools,
 * content and custom tools areas to fence rects or to the parent's left side. Report leaves those
 * areas as they were.
 */
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class TopPanelRectUpdater : MonoBehaviour
    {
        [SerializeField] private RectTransform topPanelRect;
        [SerializeField] private RectTransform middlePanelRect;
        [SerializeField] private RectTransform widgetCanvasRect;
        [SerializeField] private RectTransform toolsTabRect;
        [SerializeField] private RectTransform templatesTabRect;
        [SerializeField] private RectTransform maquettesTabRect;

        [SerializeField] private RectTransform managementPanelAndToolsFenceEdit;
        [SerializeField] private RectTransform managementPanelAndToolsFencePlay;
        [SerializeField] private RectTransform toolsTabAndTemplatesTabFence;
        [SerializeField] private RectTransform toolsTabAndMaquetteNameBlockFence;
        [SerializeField] private RectTransform contentViewRect;
        [SerializeField] private RectTransform editModeContentViewFence;
        [SerializeField] private RectTransform customAndDefaultToolsFence;
        [SerializeField] private RectTransform customToolsRect;

        public void OnModeSet(CanvasModes mode)
        {
            switch (mode)
            {
                case CanvasModes.Demo:
                    // In Demo, Edit and Play the widget canvas ends at the bottom of the middle
                    // panel, and zeroing offsetMax removes any gap.
                    widgetCanvasRect.anchorMax = new Vector2(widgetCanvasRect.anchorMax.x, middlePanelRect.anchorMin.y);
                    widgetCanvasRect.offsetMax = Vector2.zero;

                    // Demo stretches the tools tab and custom tools to the parent's left side and
                    // leaves the content view as it is.
                    toolsTabRect.anchorMin = new Vector2(0, toolsTabRect.anchorMin.y);
                    toolsTabRect.offsetMin = Vector2.zero;

                    customToolsRect.anchorMin = new Vector2(0, customToolsRect.anchorMin.y);
                    customToolsRect.offsetMin = Vector2.zero;

                    break;
                case CanvasModes.Edit:
                    widgetCanvasRect.anchorMax = new Vector2(widgetCanvasRect.anchorMax.x, middlePanelRect.anchorMin.y);
                    widgetCanvasRect.offsetMax = Vector2.zero;

                    // Edit starts the content view, the tools tab and the custom tools at the
                    // right edges of their fence rects; for example, a fence with anchorMax.x 0.2
                    // gives an anchorMin.x of 0.2.
                    contentViewRect.anchorMin = new Vector2(editModeContentViewFence.anchorMax.x, contentViewRect.anchorMin.y);
                    contentViewRect.offsetMin = Vector2.zero;

                    toolsTabRect.anchorMin = new Vector2(managementPanelAndToolsFenceEdit.anchorMax.x, toolsTabRect.anchorMin.y);
                    toolsTabRect.offsetMin = Vector2.zero;

                    customToolsRect.anchorMin = new Vector2(customAndDefaultToolsFence.anchorMax.x, customToolsRect.anchorMin.y);
                    customToolsRect.offsetMin = Vector2.zero;

                    break;
                case CanvasModes.Play:
                    widgetCanvasRect.anchorMax = new Vector2(widgetCanvasRect.anchorMax.x, middlePanelRect.anchorMin.y);
                    widgetCanvasRect.offsetMax = Vector2.zero;

                    // Play gives the content view and custom tools the full left side and starts
                    // the tools tab at the play-mode fence.
                    contentViewRect.anchorMin = new Vector2(0, contentViewRect.anchorMin.y);
                    contentViewRect.offsetMin = Vector2.zero;
                    
                    toolsTabRect.anchorMin = new Vector2(managementPanelAndToolsFencePlay.anchorMax.x, toolsTabRect.anchorMin.y);
                    toolsTabRect.offsetMin = Vector2.zero;

                    customToolsRect.anchorMin = new Vector2(0, customToolsRect.anchorMin.y);
                    customToolsRect.offsetMin = Vector2.zero;

                    break;
                case CanvasModes.Report:
                    // Report instead ends the widget canvas at the bottom of the top panel and
                    // leaves the other rects with their previous anchors.
                    widgetCanvasRect.anchorMax = new Vector2(widgetCanvasRect.anchorMax.x, topPanelRect.anchorMin.y);
                    widgetCanvasRect.offsetMax = Vector2.zero;

                    break;
            }
        }
    }
}
