/*
 * Describes one energy change: the reason stored as the enum member's name, the related id, and
 * the energy received and remaining. The constructor finalizes at once, so each instance is
 * complete as soon as it is built.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class EnergyEventDetails : SimpleEventDetails
{
    public enum EnergyOccasion
    {
        UnLockFact,
        UnLockTheme,
        CompleteTest,
        ListenForgottenCard,
        BuyEnergy,
        CompleteQuest
    }

    [SerializeField]
    internal string occasion;
    [SerializeField]
    internal string id;
    [SerializeField]
    internal int receivedEnergy;
    [SerializeField]
    internal int remainedEnergy;

    public EnergyEventDetails(EnergyOccasion occasion, string id, int receivedEnergy, int remainedEnergy)
    {
        this.occasion = occasion.ToString();
        this.id = id;
        this.receivedEnergy = receivedEnergy;
        this.remainedEnergy = remainedEnergy;
        Finilize();
    }

    public override string Json
    {
        get => JsonUtility.ToJson(this);
    }
}
