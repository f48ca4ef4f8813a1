/*
 * Serializable holder of a min and a max float bound.
 */
using System;
using UnityEngine;

[Serializable]
public class Constraint
{
    [SerializeField] internal float min;
    [SerializeField] internal float max;
}
