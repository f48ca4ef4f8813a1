/*
 * Unity-serializable pair of a project and its position in the project sequence.
 */
using System;
using UnityEngine;

[Serializable]
public class ProjectWithPosition
{
    [SerializeField] public ProjectData item;
    [SerializeField] internal int position;
}
