/*
 * When the pointer leaves this object, it moves the linked activation handler to the end of its
 * parent's children, so the handler draws above its siblings.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public class ScrollProtectionSwitcher : MonoBehaviour, IPointerExitHandler
    {
        [SerializeField] private ActivationHandler activationHandler;

        public void OnPointerExit(PointerEventData eventData)
        {
            activationHandler.transform.SetAsLastSibling();
        }
    }
}
