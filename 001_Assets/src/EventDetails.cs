/*
 * General event details with an optional description and location plus a list of named occasions.
 * Finilize(string, ...) and GetFinal(string, ...) each append a last-action occasion before
 * delegating to the base versions, so calling either twice adds two entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EventDetails : SimpleEventDetails
{
    [SerializeField]
    internal string description = null;
    [SerializeField]
    internal string location = null;
    [SerializeField]
    internal List<Occasion> occasions = new List<Occasion>();

    public EventDetails()
    {
    }
    
    public EventDetails(string description)
    {
        this.description = description;
    }
    
    public EventDetails(string description, string location)
    {
        this.description = description;
        this.location = location;
    }
    
    public string Finilize(string lastAction, float _duration = float.NaN)
    {
        occasions.Add(new Occasion(lastAction));
        return base.Finilize(_duration);
    }

    public SimpleEventDetails GetFinal(string lastAction, float _duration = float.NaN)
    {
        occasions.Add(new Occasion(lastAction));
        return GetFinal(_duration);
    }
    
    public void AddOccasion(string o)
    {
        occasions.Add(new Occasion(o));
    }
}
