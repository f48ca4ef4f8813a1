/*
 * Receives select, deselect and click events for a UI element, but all three handlers are empty,
 * so nothing happens, including to inputName.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShowFieldNamePanel : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerClickHandler
{
    [SerializeField] private Text inputName;

    public void OnDeselect(BaseEventData eventData)
    {
        
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        
    }

    public void OnSelect(BaseEventData eventData)
    {
        
    }
}
