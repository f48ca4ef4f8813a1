/*
 * Forwards Unity pointer up and down events on this object to two actions given through Init.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CL.UI.UIMechanics
{
    public class OnPointerUpAndDownWatcher : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
    {
        /// <summary>
        /// Both stay unset until Init runs, so a pointer event before Init, or a null passed to it,
        /// throws NullReferenceException.
        /// </summary>
        private Action onPointerUp;
        private Action onPointerDown;

        public void Init(Action onPointerUp, Action onPointerDown)
        {
            this.onPointerUp = onPointerUp;
            this.onPointerDown = onPointerDown;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            onPointerUp();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            onPointerDown();
        }

        private void Update()
        {

        }
    }
}
