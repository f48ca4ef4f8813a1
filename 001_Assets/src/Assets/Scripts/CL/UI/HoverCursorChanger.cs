/*
 * Sets the serialized cursor while the pointer is over this object and restores the default cursor
 * when it leaves.
 */
namespace Assets.Scripts.CL.UI
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class HoverCursorChanger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] 
        private CursorChanger.CursorType cursorOnHover;
        public void OnPointerEnter(PointerEventData eventData)
        {
            CursorChanger.Instance.TrySetCursor(cursorOnHover);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Exit always asks for Default, not for the cursor that was in use before entry.
            CursorChanger.Instance.TrySetCursor(CursorChanger.CursorType.Default);
        }
    }
}
