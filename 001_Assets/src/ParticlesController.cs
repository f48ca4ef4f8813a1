/*
 * Wraps one ParticleSystem with a completion callback and a per-frame callback. Update calls the
 * per-frame callback while the system emits. On the first frame it is not emitting, Update runs
 * the completion callback once and clears both.
 */
using UnityEngine;
using System;

public class ParticlesController : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem particle;

    private Action callback;
    private Action callbackForUpdate;
    
    public bool isPlaying
    {
        get{return particle.isEmitting;}
    }

    public void ResetCallback()
    {
        callback = null;
    }

    public void PlayParticle(Action callback = null, Action callbackForUpdate = null)
    {
        particle.Play();
        
        // A null argument keeps any callback stored earlier instead of clearing it.
        if(callback!=null)
            this.callback = callback;
        
        if(callbackForUpdate!=null)
            this.callbackForUpdate = callbackForUpdate;
    }

    public void StopParticle(Action callback = null)
    {
        particle.Stop();
        if(callback!=null)
            this.callback = callback;
    }

    private void Update()
    {
        if(!particle.isEmitting && callback!=null)
        {
            callback();
            callback = null;
            callbackForUpdate = null;
        }
        if(particle.isEmitting)
        {
            callbackForUpdate?.Invoke();
        }
    }
}
