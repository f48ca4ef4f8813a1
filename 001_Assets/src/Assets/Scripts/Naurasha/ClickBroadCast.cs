/*
 * Forwards every pointer click on this object to the ToggleBroadCast component on the same
 * GameObject.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Naurasha
{
    public class ClickBroadCast : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            GetComponent<ToggleBroadCast>().Click();
        }
    }
}
