using System.Collections.Generic;

namespace Authorization
{
    /// <summary>
    /// Server answer to a login or refresh: the licence, the tokens and the user's roles.
    /// </summary>
    public class LicenseRecordResponse : BaseResponse
    {
        public FullLicense license;
        public AuthResponse auth;
        public HashSet<string> roles;
    }
}
