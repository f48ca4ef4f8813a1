/*
 * Refreshes a stored local license and returns a flag with the response.
 */
using System.Threading.Tasks;

namespace Authorization
{
    public interface IRefresh
    {
        Task<(bool, T)> Refresh<T>(LocalLicenseRecord license) where T : LicenseRecordResponse, new();
    }
}
