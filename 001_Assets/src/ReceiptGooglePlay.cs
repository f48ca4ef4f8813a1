/// <summary>
/// Pairs a receipt's JSON text with its signature string.
/// </summary>
public class ReceiptGooglePlay
{
    public string json;
    public string signature;
}
