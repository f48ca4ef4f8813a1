/*
 * Speaks the entry with the given id through an animated object, with an optional completion
 * callback.
 */
using System;

public interface IVoice
{
    void Say(string id, ITalking animatedObject, Action callbaskAction =  null);
}
