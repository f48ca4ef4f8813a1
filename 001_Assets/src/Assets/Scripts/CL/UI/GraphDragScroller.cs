/*
 * Turns a drag on this object into horizontal scrolling of the graph, converting the pointer delta
 * from screen pixels to canvas units.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.CL.UI
{
    public class GraphDragScroller : MonoBehaviour, IDragHandler
    {
        [SerializeField]
        private Canvas canvas;

        [SerializeField]
        private GraphComponents graphComponents;

        private void Awake()
        {
            if (!canvas) canvas = GetComponentInParent<Canvas>();
        }

        public void OnDrag(PointerEventData eventData)
        {
            // The sign is flipped; e.g. delta.x 20 at scale factor 2 gives DragGraph(-10).
            graphComponents.GetSensorFunctionality().DragGraph(-eventData.delta.x / canvas.scaleFactor);
        }
    }
}
