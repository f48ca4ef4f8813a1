namespace Authorization
{
    /// <summary>
    /// Products whose users register themselves (isNew in the request marks a registration); same
    /// login and refresh calls as the credentials provider.
    /// </summary>
    public class SelfRegistrationLicenseProvider : WithCredentialsLicenseProvider
    {
    }
}
