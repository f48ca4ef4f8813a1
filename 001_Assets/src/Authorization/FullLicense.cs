/*
 * License record that holds owner, worker, product, a long ttl, a hardware ID, a master flag and
 * an expiry string.
 */
namespace Authorization
{
    public struct FullLicense
    {
        public string owner;
        public string worker;
        public string product;
        public long ttl;
        public string hardwareId;
        public bool master;
        public string expired;
    }
}
