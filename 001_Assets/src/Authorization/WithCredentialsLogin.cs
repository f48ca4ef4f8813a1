/*
 * Posts the login request as JSON and returns success, the parsed response and the call's response
 * string.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Authorization
{
    public class WithCredentialsLogin : ILogin
    {
        private const string LOGIN_URL = "/pub/persons/login";

        public async Task<(bool, T, string)> Login<T, R>(R request)
            where T : LicenseRecordResponse, new()
            where R : LoginRequest
        {
            var data = JsonUtility.ToJson(request);
            var result = (false, default(T), string.Empty);
            var apicall = new Statistics.ApiCall<T>(LOGIN_URL, Statistics.HttpMethod.POST, data,
                response => { result = (true, response, string.Empty); },
                (noOkResp, status) => { result = (false, noOkResp, string.Empty); }
            );
            await Statistics.statistics.SendInThreadPoolWithAwaiting(apicall);
            // Set after the await on both outcomes, overwriting the empty string the callbacks
            // wrote; the rest stays (false, null) if no callback runs.
            result.Item3 = apicall.response;
            return result;
        }
    }
}
