/*
 * Hands the base scaling logic this object's transform cast to RectTransform.
 */
using UnityEngine;


public class RectTransformScalingInScreenSize : TransformScalingInScreenSize
{
    protected override Transform CurrentTransform => (RectTransform)transform;

    protected override void Init()
    {
        base.Init();
    }
}
