namespace Authorization
{
    /// <summary>
    /// Key-based school products: the key is sent as the username of the login, tokens are renewed
    /// by the shared refresh.
    /// </summary>
    public class SchoolLicenseProvider : WithCredentialsLicenseProvider
    {
    }
}
