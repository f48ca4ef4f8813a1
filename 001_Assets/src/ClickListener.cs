/*
 * Forwards Unity pointer and drag events to public callbacks, which stay unset until another
 * component assigns them. Beginning a drag sets a flag that ending the drag clears, and
 * WaitingCheckDrag drops its callback while that flag is set. The static pair shares one details
 * object: RecordPointerDownEvent must run before FailPointerDownEvent, which reports it as a
 * failed unlock to the event processor and quests.
 */
using System;
using System.Collections;
using Assets.Scripts.Quests;
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickListener : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IDragHandler, IEndDragHandler, IBeginDragHandler, IPointerClickHandler
{
    private bool blockedPointerEvents;
    
    public bool pointerUpWaiting;
    public bool pointerDownWaiting;
    public bool pointerEnterWaiting;
    public bool pointerExitWaiting;
    
    public Action pointerUpCallback;
    public Action pointerDownCallback;
    public Action pointerEnterCallback;
    public Action pointerExitCallback;
    public Action pointerClickCallback;
    public Action<PointerEventData> beginDragCallback;
    public Action<PointerEventData> dragCallback;
    public Action<PointerEventData> endDragCallback;

    public void SetUpWaitingBooleans(bool state)
    {
        pointerUpWaiting = state;
        pointerDownWaiting = state;
        pointerEnterWaiting = state;
        pointerExitWaiting = state;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        pointerDownCallback?.Invoke();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        pointerUpCallback?.Invoke();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        pointerEnterCallback?.Invoke();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        pointerExitCallback?.Invoke();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        pointerClickCallback?.Invoke();
    }

    /// <summary>
    /// Without waiting, the callback is deferred one frame; with waiting, a 0.1 second realtime
    /// wait is used. Either way, a drag begun in the meantime cancels the callback.
    /// </summary>
    private IEnumerator WaitingCheckDrag(bool waiting, Action callback)
    {
        if (!waiting)
        {
            yield return null;
            if (blockedPointerEvents)
                yield break;
            callback?.Invoke();
        }
        else
        {
            yield return new CustomWaitForSecondsRealtime(0.1f, () =>
            {
                if (blockedPointerEvents)
                    return;
                
                callback?.Invoke();
            });
        }
    }
   
    public void OnBeginDrag(PointerEventData eventData)
    {
        // The flag is set before the callback so that any pending WaitingCheckDrag sees the drag.
        blockedPointerEvents = true;
        beginDragCallback?.Invoke(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        dragCallback?.Invoke(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        blockedPointerEvents = false;
        endDragCallback?.Invoke(eventData);
    }

    public static SimpleEventDetails RecordPointerDownEvent()
    {
        // Each call replaces the shared details and starts them as unsuccessful.
        _pointerEventDetails = new SimpleEventDetails();
        _pointerEventDetails.unsuccessful = true;
        return _pointerEventDetails;
    }

    public static void FailPointerDownEvent(string location)
    {
        // Reads the details stored by the last RecordPointerDownEvent call and passes NaN to
        // GetFinal.
        EventProcessor.Instance.AddEvent(UserEventType.EventType.FailToUnlock, location, _pointerEventDetails.GetFinal(Single.NaN));
        
        Quest.OnItemUnlockFailed(location);
    }

    private static SimpleEventDetails _pointerEventDetails;
}
