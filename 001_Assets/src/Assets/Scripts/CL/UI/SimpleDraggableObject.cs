/*
 * Lets a UI element be dragged with the pointer. During a drag it follows the pointer, turns
 * translucent, lets raycasts pass through and raises its canvas to a high sorting order. When the
 * drag ends it restores the alpha, the raycasts and the sorting order saved in Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.CL.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class SimpleDraggableObject : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        [SerializeField] protected RectTransform rectTransform;
        [SerializeField] protected CanvasGroup canvasGroup;

        [SerializeField] protected Canvas canvas;
        private int startLayer;
        protected const int HIGH_CANVAS_LAYER = 500;

        [SerializeField] protected float canvasGroupAlphaDefault = 1f;
        [SerializeField] protected float canvasGroupAlphaOnDrag = 0.5f;


        protected virtual void Awake()
        {
            if (canvas == null)
            {
                // Falls back to the nearest parent canvas, since the scaleFactor and sortingOrder
                // used below need one.
                canvas = GetComponentInParent<Canvas>();
            }

            // Saved only once here, so SortBack restores the order from Awake even if it was
            // changed later.
            SaveStartCanvasLayer();
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            // The pointer delta is in screen pixels, so dividing by the canvas scale gives
            // anchored units; with scaleFactor 2, a 10-pixel move shifts the element by 5.
            rectTransform.anchoredPosition += eventData.delta / canvas.scaleFactor;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            BlockCanvasGroup();
            SortToTop();
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            UnBlockCanvasGroup();
            SortBack();
        }

        protected void BlockCanvasGroup()
        {
            canvasGroup.alpha = canvasGroupAlphaOnDrag;
            // With raycasts off, pointer events during the drag reach whatever lies under the
            // element.
            canvasGroup.blocksRaycasts = false;
        }

        public void UnBlockCanvasGroup()
        {
            canvasGroup.alpha = canvasGroupAlphaDefault;
            canvasGroup.blocksRaycasts = true;
        }

        private void SaveStartCanvasLayer()
        {
            startLayer = canvas.sortingOrder;
        }

        protected virtual void SortToTop()
        {
            canvas.sortingOrder = HIGH_CANVAS_LAYER;
        }

        protected virtual void SortBack()
        {
            canvas.sortingOrder = startLayer;
        }
    }
}
