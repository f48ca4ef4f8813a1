using System;

/// <summary>
/// Body of the request for the content of a purchase; the callers send it as it is built by the
/// store flow and read nothing of it.
/// </summary>
[Serializable]
public class PurchaseRequest
{
}
