/*
 * On pointer enter, moves the target to the end of its parent's children, which draws it above its
 * UI siblings.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace CL.UI.UIMechanics
{
    public class LastSiblingSetterOnHover : MonoBehaviour, IPointerEnterHandler
    {
        [SerializeField] private Transform objectToSetAsLastSibling;

        public void OnPointerEnter(PointerEventData eventData)
        {
            objectToSetAsLastSibling.SetAsLastSibling();
        }
    }
}
