/*
 * Runs a settable action each time the object receives a pointer click from the EventSystem. Until
 * InitOnClickAction replaces it, the action does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CL.Blocks.CustomTable
{
    public class OnClickActionWatcher : MonoBehaviour, IPointerClickHandler
    {
        private Action onClickAction = () => { };

        public void InitOnClickAction(Action action)
        {
            onClickAction = action;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            onClickAction();
        }
    }
}
