/*
 * Window that shows on pointer enter and hides on pointer exit, running any pending callback once
 * on the next enter and then clearing it.
 */
using UnityEngine.EventSystems;

public class WindowPointerHandler : Window, IPointerEnterHandler, IPointerExitHandler
{   
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (callback != null)
        {
            callback();
            callback = null;
        }
        SetActive(true);
    }    

    public void OnPointerExit(PointerEventData eventData)
    {        
        SetActive(false);
    }
}
