/*
 * Forwards pointer enter and exit events to two callbacks supplied through Init. Init must run
 * before the first event, because the handlers invoke the stored actions with no null check.
 */
using UnityEngine.EventSystems;
using System;
using UnityEngine;

namespace CL.UI.UIMechanics
{
    public class HoverButtonWatcher : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private Action onPointerEnter;
        private Action onPointerExit;

        public void Init(Action onPointerEnter, Action onPointerExit)
        {
            this.onPointerEnter = onPointerEnter;
            this.onPointerExit = onPointerExit;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            onPointerEnter.Invoke();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            onPointerExit.Invoke();
        }
    }
}
