/// <summary>
/// Holds a purchase's order, package, product, time, state and token as six strings.
/// </summary>
public class PurchaseTokenData
{
    public string orderId;
    public string packageName;
    public string productId;
    public string purchaseTime;
    public string purchaseState;
    public string purchaseToken;
}
