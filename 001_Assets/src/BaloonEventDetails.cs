/*
 * Records one balloon level run. Occasions such as hazards, checkpoints or pickups, each with the
 * balloon's health and position, are gathered in a set and copied into a serializable list just
 * before JSON output. Complete, Fail and Exit pick the event type and finalize, which commits the
 * event and clears the set for the next run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class BaloonOcassion : Occasion
{
    [Serializable]
    public enum Ocassions
    {
        ImmortalWorks,
        Medcit,
        Geyser,
        WhiteCloud,
        Artifact,
        Tornado,
        WindForward,
        WindBackWard,
        Enemy,
        Land,
        CheckPoint,
        Energy,
    }
    
    [SerializeField]
    internal float health;
    [SerializeField]
    internal float x;
    [SerializeField]
    internal float y;
    
    public BaloonOcassion(Ocassions type, float health, float x, float y) : base(type.ToString())
    {
        this.health = health;
        this.x = x;
        this.y = y;
    }
}

[Serializable]
public class BaloonEventDetails : AutoCommitDetails, ISerializationCallbackReceiver
{
    /// <summary>
    /// Equality comes from Occasion alone, so health and position are ignored; an occasion with the
    /// same type and time string as one already held is not added again.
    /// </summary>
    private HashSet<BaloonOcassion> _occasions = new HashSet<BaloonOcassion>();
    
    [SerializeField]
    internal List<BaloonOcassion> occasions;
    [SerializeField]
    internal string control;
    
    public BaloonEventDetails(string o, string control) : base(UserEventType.EventType.LevelComplete, o)
    {
        this.control = control;
    }

    public void Complete()
    {
        _type = UserEventType.EventType.LevelComplete;
        Finilize();
    }

    public void Fail()
    {
        _type = UserEventType.EventType.LevelFail;
        unsuccessful = true;
        Finilize();
    }

    public void Exit()
    {
        _type = UserEventType.EventType.LevelExit;
        Finilize();
    }

    public void AddOccasion(BaloonOcassion o)
    {
        _occasions.Add(o);
    }
    
    public override string Json
    {
        get => JsonUtility.ToJson(this);
    }

    protected override void Reset()
    {
        base.Reset();
        _occasions.Clear();
    }

    /// <summary>
    /// JsonUtility calls this before writing, so the written list always mirrors the set.
    /// </summary>
    public void OnBeforeSerialize()
    {
        occasions = _occasions.ToList();
    }

    public void OnAfterDeserialize()
    {
    }
}
