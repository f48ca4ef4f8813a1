/*
 * Logs in for several products with one wrapping request; the task yields a list of tuples, each
 * holding a flag, a response and a string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Authorization
{
    public interface ILoginMultipleProducts
    {
        Task<List<(bool, T, string)>> Login<T, TR>(LoginMultipleProductsRequest<TR> request) where T : LicenseRecordResponse, new() where TR : LoginRequest;
    }
}
