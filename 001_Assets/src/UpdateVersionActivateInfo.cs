/*
 * Hovering shows the update notification through UpdateNotificationControl, and hiding the window
 * closes it.
 */
using UnityEngine.EventSystems;

public class UpdateVersionActivateInfo : ObjectActivateInfo
{
    protected override void SetPointerEnterLogic()
    {
        pointerEnterLogic = new NotificationUpdateLogic();
    }

    protected override void HideWindow()
    {
        UpdateNotificationControl.Instance.Show(false);
    }        

    /// <summary>
    /// Handles only pointer enter; closing goes through HideWindow.
    /// </summary>
    protected class NotificationUpdateLogic : IPointerLogicHandler
    {
        public void PointerEnterHandler(PointerEventData eventData)
        {
            UpdateNotificationControl.Instance.Show(true);
        }       
    }
}
