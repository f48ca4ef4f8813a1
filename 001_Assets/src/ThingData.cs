/*
 * Serializable item record pairing an item id with a quantity.
 */
using System;

[Serializable]
public class ThingData
{
    public string itemId;
    public int quantity;

    public ThingData(string itemId, int quantity)
    {
        this.itemId = itemId;
        this.quantity = quantity;
    }
}
