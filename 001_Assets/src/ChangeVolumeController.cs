/*
 * Drives sound volume from a slider. It uses GameMainControl's silent setter during a drag or a
 * programmatic change, and the full setter when a drag ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class ChangeVolumeController : MonoBehaviour, IEndDragHandler, IBeginDragHandler
{
    [SerializeField]
    protected Slider slider;
    
    protected bool isSilent = false;
    protected float startDragVolume;

    public float SliderValue {get{return slider.value;}}
    public bool IsSilent => isSilent;

    public UnityEvent<bool> OnVolumeChanges = new UnityEvent<bool>();

    public void SetSliderValue(float value)
    {
        slider.value = value;
    }
    
    public void ChangeVolumeSilent(float _value)
    {
        // Any handler run during this assignment sees isSilent as true; the flag is cleared right
        // after.
        isSilent = true;
        slider.value = _value;
        isSilent = false;
    }

    public virtual void ChangeVolume()
    {
        if (isSilent)
            GameMainControl.gameMainControl.SimpleChangeVolume(slider.value);
        else
            GameMainControl.gameMainControl.ChangeVolume(slider.value);
        
        // Passes true when the value ends above startDragVolume, which only OnBeginDrag records.
        OnVolumeChanges.Invoke(slider.value > startDragVolume);
    }

    public virtual void OnEndDrag(PointerEventData eventData)
    {
        isSilent = false;
        ChangeVolume();
    }

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        // The flag stays true through the drag, so intermediate changes take the silent path.
        isSilent = true;
        startDragVolume = slider.value;
    }
}
