/*
 * Music variant of the volume slider: it applies the value through the music setters, and when a
 * drag ends it plays a change cue telling whether the music went up from the drag's start.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ChangeMusicVolume : ChangeVolumeController
{
    public override void ChangeVolume()
    {
        if (isSilent)
            GameMainControl.gameMainControl.SimpleChangeMusicVolume(slider.value);
        else
            GameMainControl.gameMainControl.ChangeMusicVolume(slider.value);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        isSilent = false;
        ChangeVolume();

        NaurashaMainControl.instance.PlayChangeMusic(slider.value > startDragVolume);
    }
}
