/*
 * Queues a speech id with its animated object and callback; an empty id just runs the callback.
 */
using System;
using UnityEngine;


public class Voice : Interactable, IVoice
{
	virtual public void Say(string id, ITalking animatedObject, Action callbask = null)
	{
        if (string.IsNullOrEmpty(id))
        {
            callbask?.Invoke();
        }
        else SpeechCashe.speechCashe.Enqueue(id, animatedObject, callbask);
	}
}
