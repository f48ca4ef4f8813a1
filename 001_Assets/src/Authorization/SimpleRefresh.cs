/*
 * Exchanges a stored refresh token for a new license response by posting it to the refresh
 * endpoint under the record's product.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Authorization
{
    public class SimpleRefresh : IRefresh
    {
        private const string _REFRESH = "/pub/refresh";

        public async Task<(bool, T)> Refresh<T>(LocalLicenseRecord license)
            where T : LicenseRecordResponse, new()
        {
            // Requires license.auth to be non-null.
            var request = new TokenData
            {
                token = license.auth.refreshToken
            };
            var data = JsonUtility.ToJson(request);
            // Stays (false, null) if neither callback runs; the failure callback also keeps its
            // parsed response in Item2.
            var result = (false, default(T));

            await Statistics.statistics.SendInThreadPoolWithAwaiting(
                new Statistics.ApiCall<T>(_REFRESH, Statistics.HttpMethod.POST, data, license.license.product,
                    response => { result = (true, response); },
                    (notOk, status) => { result = (false, notOk); }
                ));
            return result;
        }
    }
}
