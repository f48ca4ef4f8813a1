/*
 * Switches two inspector-assigned groups of notification effects on and off. A bright show turns
 * both groups on, a soft show only the soft group, and hiding turns both off.
 */
using System.Collections.Generic;
using UnityEngine;

public class NotificationEffectData : MonoBehaviour
{
    [SerializeField] private List<GameObject> brightEffect;
    [SerializeField] private List<GameObject> softEffect;

    /// <summary>
    /// Soft effects are on in both show modes, so this reads true after either show and false after
    /// hiding. softEffect must have at least one entry.
    /// </summary>
    public bool NotificationShowed => softEffect[0].activeSelf;

    private void BrightEffectsEnable(bool show)
    {
        foreach (var effect in brightEffect)
        {
            effect.SetActive(show);
        }
    }

    private void SoftEffectsEnable(bool show)
    {
        foreach (var effect in softEffect)
        {
            effect.SetActive(show);
        }
    }

    public void BrightEffectShow()
    {
        BrightEffectsEnable(true);
        SoftEffectsEnable(true);
    }

    public void SoftEffectShow()
    {
        BrightEffectsEnable(false);
        SoftEffectsEnable(true);
    }

    public void HideAllEffects()
    {
        BrightEffectsEnable(false);
        SoftEffectsEnable(false);
    }
}
