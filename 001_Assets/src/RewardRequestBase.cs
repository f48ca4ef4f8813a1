/*
 * Minimal reward payload holding only the scene identifier.
 */
using System;
using UnityEngine;

[Serializable]
public class RewardRequestBase
{
    [SerializeField]
    internal string scene;

    public RewardRequestBase(string scene)
    {
        this.scene = scene;
    }
}
