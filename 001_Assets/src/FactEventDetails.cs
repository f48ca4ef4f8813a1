/*
 * Tracks one fact by id, starting as OpenFact. Each method switches the event type and finalizes,
 * which commits that event and restarts the timer, so one instance can log several stages.
 */
using System;
using UnityEngine;

[Serializable]
public class FactEventDetails : AutoCommitDetails
{
    public override string Json
    {
        get => JsonUtility.ToJson(this);
    }

    public FactEventDetails(string id) : base(UserEventType.EventType.OpenFact, id)
    {
        
    }

    public void SeenFact()
    {
        _type = UserEventType.EventType.SeenFact;
        Finilize();
    }

    public void FullListenFact()
    {
        _type = UserEventType.EventType.ListenedFullFact;
        Finilize();
    }

    public void ListenedForgottenFact()
    {
        _type = UserEventType.EventType.ListenedForgottenFact;
        Finilize();
    }
}
