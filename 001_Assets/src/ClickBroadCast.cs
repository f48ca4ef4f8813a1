/*
 * Forwards each pointer click on this object to its ToggleBroadCast component's Click method.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ClickBroadCast : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        GetComponent<ToggleBroadCast>().Click();
    }
}
