/// <summary>
/// Pairs a product record with its display content, storing both references as given.
/// </summary>
public class FullDrasavoProduct
{
    public DrasavoProduct product;
    public DrasavoProductContent content;

    public FullDrasavoProduct(DrasavoProduct product, DrasavoProductContent content)
    {
        this.product = product;
        this.content = content;
    }
}
