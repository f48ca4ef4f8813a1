/*
 * Serializable wrapper over an array of positioned tasks, whose TaskDatas builds a new list of
 * just the task items on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class DataContainer : SerializableData
{
    [SerializeField]
    public TaskWithPosition[] items;

    public List<TaskData> TaskDatas
    {
        get
        {
            // A null or empty array yields an empty list rather than null.
            if (items == null || items.Length == 0)
                return new List<TaskData>();

            return items.Select(d => d.item).ToList();
        }
    }
}
