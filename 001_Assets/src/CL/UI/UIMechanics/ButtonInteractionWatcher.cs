/*
 * Forwards Unity pointer enter, exit and click events on this object to actions set by its owner.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CL.UI.UIMechanics
{
    public class ButtonInteractionWatcher : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        /// <summary>
        /// These start as no-op actions, so events before the Init calls do nothing; each Init call
        /// replaces the earlier action rather than adding to it.
        /// </summary>
        private Action onPointerEnter = () => { };
        private Action onPointerExit = () => { };
        private Action onPointerClick = () => { };

        /// <summary>
        /// Passing null makes the matching event throw when it fires.
        /// </summary>
        public void InitHoverActions(Action onPointerEnter, Action onPointerExit)
        {
            this.onPointerEnter = onPointerEnter;
            this.onPointerExit = onPointerExit;
        }

        public void InitClickAction(Action onPointerClick)
        {
            this.onPointerClick = onPointerClick;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            onPointerEnter();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            onPointerExit();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            onPointerClick();
        }
    }
}
