/*
 * On a click, moves this object to the back of its siblings' draw order and tells the widget to
 * set edit-object states. It then asks VirtualMouse to reinvoke the click.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.CL.UI
{
    public class ScrollProtection : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private CanvasWidget widget;
        public void OnPointerClick(PointerEventData eventData)
        {
            transform.SetAsFirstSibling();

            widget.SetEditObjectStatesIfInProgress(true);
            VirtualMouse.ReinvokeMouseClick();
        }
    }
}
