/// <summary>
/// Holds a receipt's store, transaction id and payload as strings.
/// </summary>
public class ReceiptFull
{
    public string Store;
    public string TransactionID;
    public string Payload;
}
