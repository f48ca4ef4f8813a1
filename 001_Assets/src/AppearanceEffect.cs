/*
 * Fades a sprite in from its current alpha to fully opaque over a given duration. It runs as a
 * coroutine that yields one custom wait object driven by three lambdas: a check on alpha, a final
 * snap to the target, and a per-frame lerp step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class AppearanceEffect
{
    public IEnumerator Launch( SpriteRenderer render, float timeAnimation )
    {
        float time = 0;

        var startColor  = render.color;
        var targetColor = startColor;
        targetColor.a = 1;

        yield return new CustomWaitForBoolean( () => targetColor.a != render.color.a,
                                               () => render.color = targetColor,
                                               () =>
                                               {
                                                   time += Time.deltaTime;

                                                   // Color.Lerp clamps t to 0..1. For example, with
                                                   // timeAnimation 0.5 and 0.25 s elapsed, t is 0.5, so
                                                   // alpha sits halfway between the start alpha and 1.
                                                   var color = Color.Lerp( startColor, targetColor, time / timeAnimation );
                                                   render.color = color;
                                               } );
    }
}
