/*
 * While enabled, invokes the callback at most once per frame, each time more than 0.1 seconds have
 * passed since enabling or since the previous call.
 */
using System;
using UnityEngine;

public class ArrowHoldingProcessor : MonoBehaviour
{
    private const float COOLDOWN = 0.1f;
    private float time;
    private Action callback = () => { };

    public void Init(Action callback) => this.callback = callback;

    private void OnEnable()
    {
        time = Time.time;
    }

    private void Update()
    {
        if (Time.time > time + COOLDOWN)
        {
            time = Time.time;
            callback();
        }
    }
}
