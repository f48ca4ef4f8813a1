/*
 * Base for drop targets. It receives Unity drop events and stores a slot index and an
 * insert-or-move flag for subclasses to act on in OnDrop. It also holds a marker object that can
 * be shown or hidden. IsActive reports the component's enabled flag, which Enable and Disable set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PlaceForDrop : MonoBehaviour, IDropHandler
{
    /// <summary>
    /// Slot index that subclasses pass to their controller on a drop.
    /// </summary>
    [SerializeField] protected int placePosition;
    [SerializeField] protected bool insertToPosition = false;
    [SerializeField] protected GameObject pointer;

    public int PlacePosition => placePosition;
    public bool InsertToPosition => insertToPosition;
    public virtual bool IsActive => enabled;

    public virtual void OnDrop(PointerEventData eventData)
    {
    }

    public void SetPlacePosition(int newPosition)
    {
        placePosition = newPosition;
    }

    private void SetActivePointer(bool active)
    {
        // The pointer object must be assigned; ShowPointer and HidePointer both go through here.
        pointer.SetActive(active);
    }

    public void ShowPointer()
    {
        SetActivePointer(true);
    }

    public void HidePointer()
    {
        SetActivePointer(false);
    }

    public void Enable()
    {
        enabled = true;
    }

    public void Disable()
    {
        enabled = false;
    }
}
