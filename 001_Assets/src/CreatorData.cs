/*
 * Serializable record of one level creator. step defaults to 20 and randomOffset to 10, and itemId
 * is left out of Unity serialization.
 */
using System;
using UnityEngine;

[Serializable]
public class CreatorData
{
    [SerializeField] internal string _id;
    [SerializeField] internal string target;
    [SerializeField] internal float[] elevation;
    [SerializeField] internal string wayType;
    [SerializeField] internal Constraint constraint;
    [SerializeField] internal string notes;
    internal string itemId;
    [SerializeField] internal float step = 20f;
    [SerializeField] internal float randomOffset = 10f;
}
