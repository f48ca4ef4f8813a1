/*
 * Groups the login and refresh services that a license client uses.
 */
namespace Authorization
{
    public interface ILicenseProvider
    {
        ILogin Login { get; }
        IRefresh Refresh { get; }
    }
}
