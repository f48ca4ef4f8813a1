/*
 * Serializable pairing of a task with its integer position.
 */
using UnityEngine;

[System.Serializable]
public class TaskWithPosition
{
    [SerializeField] internal int position;
    [SerializeField] public TaskData item;
}
