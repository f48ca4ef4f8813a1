/*
 * Payload naming the product to gift and the language, both set once in the constructor.
 */
using System;
using UnityEngine;

[Serializable]
public class GiftRequest
{
    [SerializeField]
    internal string productId;
    [SerializeField]
    internal string language;

    public GiftRequest(string productId, string language)
    {
        this.productId = productId;
        this.language = language;
    }
}
