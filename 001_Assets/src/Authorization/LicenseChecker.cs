namespace Authorization
{
    /// <summary>
    /// Offline check of a stored licence: it must be made for this machine and for the product asked
    /// for. ttl is the time of the next token refresh, not the end of the licence.
    /// </summary>
    public class LicenseChecker
    {
        public virtual bool Check(License license, string hardwareId, string product)
        {
            return license != null
                   && !string.IsNullOrEmpty(license.hardwareId) && license.hardwareId == hardwareId
                   && !string.IsNullOrEmpty(license.product) && license.product == product;
        }

        /// <summary>
        /// A ttl of zero or less is never overdue.
        /// </summary>
        public bool IsOverdue(License license) => license.ttl > 0 && license.ttl <= Statistics.TimeStampNow;
    }
}
