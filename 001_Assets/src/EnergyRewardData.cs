/*
 * Holds inspector-set references for one energy reward: its object, its type and its atom
 * animators.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnergyRewardData : MonoBehaviour
{
    [SerializeField] internal GameObject energyReward;
    [SerializeField] internal EnergyRewardType energyRewardType;
    [SerializeField] internal List<Animator> atomAnimators;
}
