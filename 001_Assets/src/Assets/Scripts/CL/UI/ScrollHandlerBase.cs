/*
 * Base for scrollbars used as spring-loaded controls: holding the pointer sets isHolding for
 * subclasses to poll, and releasing snaps the bar back to its 0.5 center.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace Assets.Scripts.CL.UI
{
    public abstract class ScrollHandlerBase : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] protected Scrollbar scrollbar;
        protected const float CENTER_OF_SCROLLBAR = 0.5f;
        protected bool isHolding; 

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            isHolding = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            scrollbar.value = CENTER_OF_SCROLLBAR;
            isHolding = false;
        }
    }
}
