/*
 * Holds the failure reason for a purchase and finalizes at construction, so it is ready to attach
 * once built.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class FailedPurchasingEventDetails : SimpleEventDetails
{
    [SerializeField]
    internal string failureReason;

    public override string Json
    {
        get => JsonUtility.ToJson(this);
    }

    public FailedPurchasingEventDetails(string failureReason)
    {
        this.failureReason = failureReason;
        Finilize();
    }
}
