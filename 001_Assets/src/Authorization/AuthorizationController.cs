using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Authorization
{
    /// <summary>
    /// Licence and login state of the app. On start it checks the stored licence of every product
    /// of the build; with one that passes the user is authorized, otherwise the sign-up window is
    /// shown and authorization waits for a login that the server accepts.
    /// </summary>
    public class AuthorizationController : MonoBehaviour
    {
        public static AuthorizationController Instance { get; protected set; }

        /// <summary>
        /// Logs in every request of a multi-product request through the licence controller.
        /// </summary>
        public static ILoginMultipleProducts GetLogin { get; } = new MultipleProductsLogin();

        private static string hardwareId;

        /// <summary>
        /// The Windows machine GUID; on other platforms the device id the engine reports.
        /// </summary>
        public static string HardwareId
        {
            get
            {
                if (hardwareId == null)
                {
                    hardwareId = Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor
                        ? global::HardwareId.GetMachineGuid()
                        : SerializeSystemInfo.GetId();
                }

                return hardwareId;
            }
        }

        /// <summary>
        /// Raised after each accepted licence check or login.
        /// </summary>
        public event Action AuthorizeCompleted = () => { };

        /// <summary>
        /// Raised once, when the first authorization is done.
        /// </summary>
        public event Action AuthModuleInitialized = () => { };

        public bool IsAuthorized { get; private set; }

        private OfflineLicenseController licenseController;
        private readonly List<string> loggedInProducts = new List<string>();

        public (string, StatisticsProduct) MainProduct =>
            (VersionController.Instance.MainProduct.ToStringEnum(), VersionController.Instance.MainProduct);

        public (string, StatisticsProduct)[] Products =>
            VersionController.Instance.StatisticsProduct.Select(product => (product.ToStringEnum(), product)).ToArray();

        /// <summary>
        /// Products whose licence passed the check or whose login was accepted, in build order, while
        /// their tokens are kept.
        /// </summary>
        public string[] AllLoggedInProducts =>
            Products.Select(product => product.Item1).Where(product => loggedInProducts.Contains(product) && LicenseAvailable(product)).ToArray();

        public string FirstLoggedInProduct() => AllLoggedInProducts.FirstOrDefault();

        public string GetLoggedProductOrDefault() => FirstLoggedInProduct() ?? MainProduct.Item1;

        public bool LicenseAvailable(string product) => licenseController != null && licenseController.LicenseAvailable(product);

        public bool IsMasterLicense(string product) => licenseController.IsMasterLicense(product);

        public (bool, int) GetBouncedMainProduct() =>
            LicenseAvailable(MainProduct.Item1) ? licenseController.GetBounced(MainProduct.Item1) : (false, 0);

        private void Awake()
        {
            if (Instance == null || PreloaderContent.outOfAccount)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Waits one frame, so every component of the scene has subscribed before the events fire.
        /// </summary>
        private IEnumerator Start()
        {
            yield return null;
            CheckLicenses();
        }

        private async void CheckLicenses()
        {
            licenseController = new OfflineLicenseController(Application.persistentDataPath);

            foreach (var product in Products)
            {
                if (await licenseController.CheckAndTryRefresh(product))
                {
                    loggedInProducts.Add(product.Item1);
                }
            }

            if (loggedInProducts.Count > 0)
            {
                Debug.Log("Licence check passed: " + string.Join(", ", loggedInProducts));
                OnAuthorized();
                return;
            }

            Debug.Log("No valid licence for " + MainProduct.Item1 + ": sign-up window");
            if (ISignUP.Instance as MonoBehaviour != null)
            {
                ISignUP.Instance.Show(true);
            }
        }

        private void OnAuthorized()
        {
            bool first = !IsAuthorized;
            IsAuthorized = true;
            AuthorizeCompleted();
            if (first)
            {
                AuthModuleInitialized();
            }
        }

        /// <summary>
        /// The server no longer knows the user: every token is dropped and the user is no longer
        /// authorized.
        /// </summary>
        public void BlockLicenses()
        {
            licenseController?.ClearAllTokens();
            loggedInProducts.Clear();
            IsAuthorized = false;
        }

        /// <summary>
        /// The bearer token of the product, or of the first logged-in product when none is named;
        /// no header without a token.
        /// </summary>
        public Statistics.WebRequestHeader[] GetAuthorizationHeaders(string product)
        {
            product = string.IsNullOrEmpty(product) ? FirstLoggedInProduct() : product;
            if (!LicenseAvailable(product))
            {
                return new Statistics.WebRequestHeader[0];
            }

            return new[] { new Statistics.WebRequestHeader("Authorization", "Bearer " + licenseController.Token(product)) };
        }

        private class MultipleProductsLogin : ILoginMultipleProducts
        {
            /// <summary>
            /// One result per request, in request order; any accepted login authorizes.
            /// </summary>
            public async Task<List<(bool, T, string)>> Login<T, TR>(LoginMultipleProductsRequest<TR> request)
                where T : LicenseRecordResponse, new() where TR : LoginRequest
            {
                var results = new List<(bool, T, string)>();
                foreach (var loginRequest in request.loginRequest)
                {
                    var result = await Instance.licenseController.Login<T, TR>(loginRequest);
                    if (result.Item1)
                    {
                        Instance.loggedInProducts.Add(loginRequest.product);
                    }
                    results.Add(result);
                }

                if (results.Any(result => result.Item1))
                {
                    Instance.OnAuthorized();
                }

                return results;
            }
        }
    }
}
