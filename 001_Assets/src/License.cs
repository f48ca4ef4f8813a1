/*
 * A plain data holder whose constructor copies its five arguments into public fields.
 * EMPTY_LICENSE is one shared instance with empty strings, a ttl of -1 and master false.
 */
using UnityEngine;

public class License {

    public static readonly License EMPTY_LICENSE = new License("", -1, "", false, "");

    public string product;
    public long ttl;
    public string hardwareId;
    public bool master;
    public string expired;

    public License(string product, long ttl, string hardwareId, bool master, string expired)
    {
        this.product = product;
        this.ttl = ttl;
        this.hardwareId = hardwareId;
        this.master = master;
        this.expired = expired;
    }
}
