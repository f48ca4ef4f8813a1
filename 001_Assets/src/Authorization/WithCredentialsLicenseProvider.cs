/*
 * Pairs the credential-based login with the plain refresh-token exchange, each created once per
 * provider.
 */
namespace Authorization
{
    public class WithCredentialsLicenseProvider : ILicenseProvider
    {
        public ILogin Login => login;
        private readonly WithCredentialsLogin login = new WithCredentialsLogin();
        public IRefresh Refresh => refresh;
        private readonly SimpleRefresh refresh = new SimpleRefresh();
    }
}
