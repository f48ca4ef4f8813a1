/*
 * Reward request that adds the current daily quest to the inherited scene id.
 */
using System;
using UnityEngine;

[Serializable]
public class RewardRequest : RewardRequestBase
{
    [SerializeField]
    internal string quest;

    public RewardRequest(string currentDailyQuest, string sceneId) : base(sceneId)
    {
        quest = currentDailyQuest;
    }
}
