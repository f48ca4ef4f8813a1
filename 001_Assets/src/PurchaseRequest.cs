using System;

/// <summary>
/// Body of the request for the content of a purchase: the pack bought and the store's receipt
/// payload, which the server checks before it sends the pack's content.
/// </summary>
[Serializable]
public class PurchaseRequest
{
    public string product;
    public string receipt;

    public PurchaseRequest(string product, ReceiptFull receipt)
    {
        this.product = product;
        this.receipt = receipt.Payload;
    }
}
