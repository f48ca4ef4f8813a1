/*
 * Sends a login request of type R and asynchronously returns a flag, a license response T and a
 * string.
 */
using System.Threading.Tasks;

namespace Authorization
{
    public interface ILogin
    {
        Task<(bool, T, string)> Login<T, R>(R request) where T : LicenseRecordResponse, new() where R : LoginRequest;
    }
}
