/*
 * Base for button updaters that switch a RectTransform anchor between a default value and a
 * pressed value.
 */
using UnityEngine;

namespace  Assets.Scripts.CL
{
    public abstract class AnchorUpdater : ButtonUpdater
    {
        [SerializeField] protected RectTransform rect;
        [SerializeField] protected float defaultAnchor;
        [SerializeField] protected float pressedAnchor;
    }
}
