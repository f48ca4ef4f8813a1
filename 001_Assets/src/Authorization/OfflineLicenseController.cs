/*
 * Keeps one license record per product for offline use: Load reads an encrypted list from
 * dataPath/common/license into a dictionary keyed by product, and Save writes it back in the same
 * shape. A provider, picked once from the main product, does login and token refresh, and every
 * successful result goes through Set, which replaces the record, updates user data and saves.
 * Username, Worker and Roles are static, so all instances share them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Authorization
{
    public class OfflineLicenseController
    {
        private readonly string _path;
        private const string PATH = "/common/license";
        private const string DIR = "/common";
        public const string SYSTEM_DATE_FORMAT = "dd.MM.yyyy H:mm:ss";
        private Dictionary<string, LocalLicenseRecord> localLicenses;
        private ILicenseProvider licenseProvider;

        public string[] Products => localLicenses.Keys.ToArray();
        /// <summary>
        /// Indexing throws KeyNotFoundException for an unknown product; a record without auth
        /// yields null.
        /// </summary>
        public string Token(string product) => localLicenses[product].auth?.token;
        public string RefreshToken(string product) => localLicenses[product].auth?.refreshToken;

        /// <summary>
        /// Short-circuits, so Token and RefreshToken index the dictionary only once the key is
        /// known to exist; both tokens must be non-empty, so ClearAllTokens makes this false.
        /// </summary>
        public bool LicenseAvailable(string product)
            => !string.IsNullOrEmpty(product)
               && localLicenses.ContainsKey(product)
               && !string.IsNullOrEmpty(Token(product))
               && !string.IsNullOrEmpty(RefreshToken(product));

        /// <summary>
        /// Throws for an unknown product; a record with no auth reports (false, 0).
        /// </summary>
        public (bool, int) GetBounced(string product)
        {
            var license = localLicenses[product];
            return license.auth != null ? (license.auth.bounced, license.auth.bounceCount) : (false, 0);
        }

        /// <summary>
        /// Reached only from CheckAndTryRefresh after LicenseAvailable passed, which already proves
        /// the key exists and auth is non-null.
        /// </summary>
        private bool VerificationRequired(string product)
            => localLicenses != null
               && localLicenses[product].auth.verificationRequired;

        public bool IsMasterLicense(string product) => localLicenses[product].license.master;

        /// <summary>
        /// The directory is created first so Save can later write the file; the provider is chosen
        /// before Load, and both read AuthorizationController.Instance.MainProduct.
        /// </summary>
        public OfflineLicenseController(string dataPath)
        {
            Directory.CreateDirectory(dataPath + DIR);
            _path = dataPath + PATH;
            SetUpLicenseProvider();

            Load();
        }

        public void Load()
        {
            if (localLicenses == null)
            {
                localLicenses = new Dictionary<string, LocalLicenseRecord>();
            }

            // Three fallbacks: a JSON list of encrypted strings, each decrypted and keyed by
            // product; then the whole file as one encrypted record; then an empty record for the
            // main product. A missing file or a duplicate product key also falls through.
            try
            {
                localLicenses = JsonUtilityWrapper.GetJsonList<string>(File.ReadAllText(_path, Encoding.UTF8))
                    .Select(LocalLicenseRecord.Decrypt)
                    .ToDictionary(obj => obj.license.product, obj => obj);
            }
            catch (Exception)
            {
                // Here localLicenses still holds what it had before the call, so this single
                // record is added to it or overwrites one entry rather than replacing the set.
                try
                {
                    var license = LocalLicenseRecord.Decrypt(File.ReadAllText(_path, Encoding.UTF8));
                    localLicenses[license.license.product] = license;
                }
                catch (Exception)
                {
                    localLicenses[AuthorizationController.Instance.MainProduct.Item1] =
                        LocalLicenseRecord.EmptyLicense();
                }
            }
        }
        
        private void SetUpLicenseProvider()
        {
            switch (AuthorizationController.Instance.MainProduct.Item2)
            {
                case StatisticsProduct.school:
                case StatisticsProduct.cards_app_school:
                case StatisticsProduct.logopedia:
                case StatisticsProduct.school_japan:
                case StatisticsProduct.robot_key:
                case StatisticsProduct.cl_school:
                case StatisticsProduct.school_kazakh:
                    licenseProvider = new SchoolLicenseProvider();
                    break;

                case StatisticsProduct.cards_app:
                case StatisticsProduct.vna_labs:
                case StatisticsProduct.expedition_magnet:
                case StatisticsProduct.school_demo:
                    licenseProvider = new SelfRegistrationLicenseProvider();
                    break;

                case StatisticsProduct.naurasha_home:
                    licenseProvider = new WithCredentialsLicenseProvider();
                    break;
            }
        }

        private LicenseChecker GetLicenseChecker(StatisticsProduct product)
        {
            switch (product)
            {
                case StatisticsProduct.school:
                case StatisticsProduct.school_kazakh:
                    return new SchoolNaurashaLicenseChecker();
                case StatisticsProduct.cards_app_school:
                case StatisticsProduct.cl_school:
                    return new SchoolLicenseChecker();
                default:
                    return new LicenseChecker();
            }
        }

        private const string USER_DATA_URL = "/game/my";
        private const string ROLE_MODERATOR = "ROLE_MODERATOR";
        private const string ROLE_WRITER = "ROLE_WRITER";
        private const string ROLE_EDITOR = "ROLE_EDITOR";
        
        /// <summary>
        /// Returns the checker's verdict on the stored license whether or not the refresh succeeds;
        /// the profile fetch runs only when the check passed.
        /// </summary>
        public async Task<bool> CheckAndTryRefresh((string, StatisticsProduct) product)
        {
            if (!LicenseAvailable(product.Item1))
            {
                return false;
            }
            
            await SettingsController.Instance.SavedServerTime.GetLastServerTime();
            var checker = GetLicenseChecker(product.Item2);
            // Taken before any refresh, so IsOverdue judges this license even if Set later
            // replaces the record.
            var license = localLicenses[product.Item1].license;
            var checkLicense = checker.Check(license, AuthorizationController.HardwareId, product.Item1);

            if (checkLicense)
            {
                if (checker.IsOverdue(license) || VerificationRequired(product.Item1))
                {
                    await Refresh<LicenseRecordResponse>(product.Item1);
                }

                await GetUsernameFromServer();
            }

            return checkLicense;
        }

        /// <summary>
        /// On success the response is stored and saved through Set before the whole tuple goes back
        /// to the caller.
        /// </summary>
        public async Task<(bool, T, string)> Login<T, R>(R request)
            where T : LicenseRecordResponse, new()
            where R : LoginRequest
        {
            var result = await licenseProvider.Login.Login<T, R>(request);
            if (result.Item1)
            {
                Set(result.Item2);
            }

            return result;
        }
        
        private async Task<(bool, T)> Refresh<T>(string product) where T : LicenseRecordResponse, new()
        {
            var result = await licenseProvider.Refresh.Refresh<T>(localLicenses[product]);
            if (result.Item1)
            {
                Set(result.Item2);
            }

            return result;
        }

        /// <summary>
        /// Keys by the product in the response, adding or replacing that entry; the file is
        /// rewritten on every call.
        /// </summary>
        private void Set(LicenseRecordResponse data)
        {
            localLicenses[data.license.product] = LocalLicenseRecord.Convert(data);
            SetUserData(data.license.owner, data.license.worker, data.roles);
            Save();
        }

        /// <summary>
        /// Static, so these read the roles from whichever login, refresh or profile fetch last
        /// called SetUserData.
        /// </summary>
        public static bool IsUserWriter => Roles.Contains(ROLE_WRITER);

        public static bool IsUserEditor => Roles.Contains(ROLE_EDITOR);

        public static bool IsUserModerator => Roles.Contains(ROLE_MODERATOR);

        /// <summary>
        /// The custom parser deserializes the body into UserDataResponse and wraps it with WrapOk;
        /// on a parse exception or bad status only a log line is written, and the user data keeps
        /// its previous values.
        /// </summary>
        private async Task GetUsernameFromServer()
        {
            await Statistics.statistics.SendInThreadPoolWithAwaitingAndCustomParsing(
                new Statistics.ApiCall<BaseResponse<UserDataResponse>>(USER_DATA_URL,
                    Statistics.HttpMethod.GET,
                    response =>
                    {
                        try
                        {
                            SetUserData(response.data.username, response.data.worker, response.data.roles);
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError("Couldn't parse userDataResponse. Response: "
                                           + response + ". Set default username. Error: " + ex);
                        }
                    },
                    (resp, status) =>
                    {
                        Debug.LogError("Get username bad response. Response: "
                                       + resp + ". Set default username.");
                    }
                ), resp => BaseResponse<UserDataResponse>.WrapOk(JsonConvert.DeserializeObject<UserDataResponse>(resp))
            );
        }

        /// <summary>
        /// Replaces nulls with empty values, so Username and Worker are never null and the role
        /// checks never see a null set.
        /// </summary>
        private void SetUserData(string username, string worker, HashSet<string> roles)
        {
            Username = username ?? "";
            Worker = worker ?? "";
            Roles = roles ?? new HashSet<string>();
        }

        public static bool UsernameIsEmail() => Username.IsEmailValid();

        public static string Username { get; private set; } = "";

        public static string Worker { get; private set; } = "";

        private static HashSet<string> Roles { get; set; } = new HashSet<string>();

        /// <summary>
        /// Records with no auth are skipped; afterwards LicenseAvailable is false for every product
        /// until Login stores new tokens.
        /// </summary>
        public void ClearAllTokens()
        {
            foreach (var record in localLicenses.Values.Where(lic => lic.auth != null))
            {
                record.auth.token = "";
                record.auth.refreshToken = "";
            }

            Save();
        }

        /// <summary>
        /// Overwrites the file with a JSON list of each record's Encrypted string, the shape the
        /// first branch of Load reads back.
        /// </summary>
        private void Save()
        {
            File.WriteAllText(_path, JsonUtilityWrapper.ToJson(localLicenses.Values.Select(license => license.Encrypted).ToList()));
        }
    }


}
