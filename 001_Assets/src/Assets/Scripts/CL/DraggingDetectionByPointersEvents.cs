using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.CL
{
    /// <summary>
    /// Hands the pointer's enter, exit, down and up on this object to the actions its owner gives
    /// (a dragger or resizer on another object, which keeps getting them while it drags).
    /// </summary>
    public class DraggingDetectionByPointersEvents : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        private Action<PointerEventData> onEnter;
        private Action<PointerEventData> onExit;
        private Action<PointerEventData> onDown;
        private Action<PointerEventData> onUp;

        public void InitAllActions(Action<PointerEventData> enter, Action<PointerEventData> exit, Action<PointerEventData> down, Action<PointerEventData> up)
        {
            onEnter = enter;
            onExit = exit;
            onDown = down;
            onUp = up;
        }

        public void InitOnEnterAction(Action<PointerEventData> enter) => onEnter = enter;

        public void InitOnExitAction(Action<PointerEventData> exit) => onExit = exit;

        public void InitOnUpAction(Action<PointerEventData> up) => onUp = up;

        public void OnPointerEnter(PointerEventData eventData) => onEnter?.Invoke(eventData);

        public void OnPointerExit(PointerEventData eventData) => onExit?.Invoke(eventData);

        public void OnPointerDown(PointerEventData eventData) => onDown?.Invoke(eventData);

        public void OnPointerUp(PointerEventData eventData) => onUp?.Invoke(eventData);
    }
}
