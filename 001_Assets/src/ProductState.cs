/// <summary>
/// Ownership state of a product: purchased, not purchased, or gift.
/// </summary>
public enum ProductState { Purchased, NonPurchased, Gift }
