/*
 * Works as a draggable border handle. It reports the start, movement and end of a drag to
 * callbacks supplied by its owner, together with its order number. Right-clicking shows a
 * plus/minus button pair at the press point. Hovering highlights the border and raises its parent
 * above its siblings. The plus button reports orderNumber + 1 and the minus button reports
 * orderNumber.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public class BorderResizer : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler,
        IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField] protected RectTransform rectOfBorderHolder;
        [SerializeField] protected RectTransform rectOfPlusAndMinusHolder;
        [SerializeField] private Image imageOfBorder;
        [SerializeField] private Button plusButton;
        [SerializeField] private Button minusButton;
        
        /// <summary>
        /// The owner sets this index. It is read when events fire, so changing it also changes what
        /// already-registered callbacks receive.
        /// </summary>
        private int orderNumber; 
        
        /// <summary>
        /// No-op defaults mean a drag event before setup calls an empty lambda instead of a null
        /// delegate.
        /// </summary>
        private Action<int> onBeginDragCallback = (_) => { };
        private Action<Vector2, int> onDragCallback = (_, _) => { };
        private Action<int> onEndDragCallback = (_) => { };
        
        public void SetOrderNumber(int number)
        {
            this.orderNumber = number;
        }

        public void SetCallbackOnPlusButtonClicked(Action<int> onPlusButtonClickCallback)
        {
            // Clearing first means each call replaces the earlier handler instead of adding
            // another. The lambda reads orderNumber at click time; with orderNumber 2, plus
            // reports 3 and minus reports 2.
            this.plusButton.onClick.RemoveAllListeners();
            this.plusButton.onClick.AddListener(() => { onPlusButtonClickCallback.Invoke(orderNumber + 1); });
        }

        public void SetCallbackOnMinusButtonClicked(Action<int> onMinusButtonClickCallback)
        {
            this.minusButton.onClick.RemoveAllListeners();
            this.minusButton.onClick.AddListener(() => { onMinusButtonClickCallback.Invoke(orderNumber); });
        }

        public void SetCallbackOnBeginDrag(Action<int> onBeginDragCallback)
        {
            this.onBeginDragCallback = onBeginDragCallback;
        }
        
        public void SetCallbackOnDrag(Action<Vector2, int> onDragCallback)
        {
            this.onDragCallback = onDragCallback;
        }
        
        public void SetCallbackOnEndDrag(Action<int> onEndDragCallback)
        {
            this.onEndDragCallback = onEndDragCallback;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            onBeginDragCallback.Invoke(orderNumber);
        }

        public void OnDrag(PointerEventData eventData)
        {
            // delta is the pointer's movement since the previous drag event, in screen pixels.
            onDragCallback.Invoke(eventData.delta, orderNumber);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            onEndDragCallback.Invoke(orderNumber);
        }
        
        public void SetPosAndSizeToBorder(Vector2 position, Vector2 size)
        {
            rectOfBorderHolder.anchoredPosition = position;
            rectOfBorderHolder.sizeDelta = size;
        }

        public void SetStateToBorder(bool state)
        {
            gameObject.SetActive(state);
        }
        
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                Vector2 localPoint;
                // Converts the press position, not the current pointer position, into the border's
                // local space using Camera.main.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    rectOfBorderHolder,
                    eventData.pressPosition,
                    Camera.main,
                    out localPoint
                );
                
                rectOfPlusAndMinusHolder.gameObject.SetActive(true);
                rectOfPlusAndMinusHolder.localPosition = localPoint;
            }
        }
        public void OnPointerEnter(PointerEventData eventData)
        {
            imageOfBorder.color = ColorHelper.HexToColor("EC1C24");
            // Moving the parent to the last sibling makes it draw above its siblings while
            // hovered.
            transform.parent.SetAsLastSibling();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            imageOfBorder.color = new Color(0, 0, 0, 0);
            // Leaving the border also hides any open plus/minus pair.
            rectOfPlusAndMinusHolder.gameObject.SetActive(false);
        }
    }
}
