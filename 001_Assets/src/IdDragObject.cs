/*
 * Gives a DragObject a string Id that anyone can read but only SetId can change.
 */
using UnityEngine;

public class IdDragObject : DragObject
{
    public string Id { get; private set; }

    public void SetId(string newId)
    {
        Id = newId;
    }
}
