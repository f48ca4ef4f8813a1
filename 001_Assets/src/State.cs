using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents state of robot position
/// </summary>
public class State
{
    /// <summary>
    /// States of objects on scene
    /// </summary>
    private Dictionary<string, QuestData.Condition> objectStates = new Dictionary<string, QuestData.Condition>();
    /// <summary>
    /// Describes robot position
    /// </summary>
    private Vector2 _vector;
    /// <summary>
    /// Describes robot angle
    /// </summary>
    private float _angle;

    /// <summary>
    /// Set state for given objectId
    /// </summary>
    /// <param name="obj">Id of object</param>
    /// <param name="state">new state to be set</param>
    public void Set(string obj, QuestData.Condition state)
    {
        // The first state for an object is stored as given; later states go through mutate, which
        // currently returns the new state.
        if (!objectStates.ContainsKey(obj)) objectStates[obj] = state;
        else objectStates[obj] = mutate(objectStates[obj], state);
    }

    /// <summary>
    /// Returns current given state
    /// </summary>
    /// <param name="initial">initial state</param>
    /// <param name="state">new state</param>
    /// <returns></returns>
    private QuestData.Condition mutate(QuestData.Condition initial, QuestData.Condition state)
    {
        return state;
    }

    /// <summary>
    /// Returns true if object exists in state
    /// </summary>
    /// <param name="id"> id of object</param>
    /// <returns></returns>
    public bool ContainsClass(string id)
    {
        return objectStates.ContainsKey(id);
    }

    /// <summary>
    /// Returns current state of object
    /// </summary>
    /// <param name="id">Id of object</param>
    /// <returns></returns>
    public QuestData.Condition Get(string id)
    {
        // An unknown id throws; call ContainsClass first.
        return objectStates[id];
    }
    /// <summary>
    /// Move Robot position
    /// </summary>
    /// <param name="speed"></param>
    public void Move(Vector2 speed)
    {
        // Speed is added as a displacement, so position is the sum of all moves.
        _vector += speed;
    }
    /// <summary>
    /// Rotate robot
    /// </summary>
    /// <param name="angle">angle to rotate by</param>

    public void Rotate(float angle)
    {
        // The angle builds up and is never wrapped to any range.
        _angle += angle;
    }

    public Vector2 Position => _vector;
    public float Angle => _angle;
}
