/*
 * A named moment stamped with local time to the second. Two occasions are equal when their types
 * match and their times are either identical strings or parse to less than 3 seconds apart. For
 * example, 10:00:00 and 10:00:02 are equal, but 10:00:00 and 10:00:03 are not.
 */
using System;
using UnityEngine;

[Serializable]
public class Occasion
{
    protected const double SENSETIVITY = 3d;
    
    [SerializeField]
    internal string type;
    [SerializeField]
    internal string time;


    public Occasion()
    {
    }

    public Occasion(string type)
    {
        this.type = type;
        time = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
    }

    public override bool Equals(object obj)
    {
        var occasion = obj as Occasion;

        if (occasion == null)
        {
            return false;
        }

        if (type != occasion.type)
        {
            return false;
        }

        if (time == occasion.time)
        {
            return true;
        }

        // DateTime.Parse throws if only one side has a null time or if a time cannot be parsed.
        var dateTime = DateTime.Parse(time);
        var otherDateTime = DateTime.Parse(occasion.time);
        
        return Math.Abs(dateTime.Subtract(otherDateTime).TotalSeconds) < SENSETIVITY;
    }

    public override int GetHashCode()
    {
        return type.GetHashCode() + 31 * time.GetHashCode();
    }
}
