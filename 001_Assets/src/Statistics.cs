/*
 * Sends the app's HTTP calls to a configured server and hands the results back to Unity's main
 * thread. One component instance, stored in the static statistics property by Awake, builds
 * BASE_URL from the server, protocol and port settings, and each ApiCall resolves a relative path
 * against it when the ApiCall is constructed. The SendInThreadPool variants first take one of
 * three semaphore slots and then run SendAndCallback on a worker task. SendAndCallback picks the
 * GET, DELETE, POST or PUT sender, or the resource download or upload routine, from the call's
 * HttpMethod. Text replies, including a fixed JSON body for connection failures, are parsed by
 * ResponseParser inside MainThreadInvoker, so the parser's callbacks run on the main thread. Each
 * semaphore wait and network call registers a CancellationTokenSource, so OnDestroy and
 * DelayedQuit can cancel whatever is still pending.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Authorization;
using Newtonsoft.Json;
using UnityEngine;
using Versions;

public class Statistics : MonoBehaviour
{
    /// <summary>
    /// Used as the reply text whenever a request fails without an HTTP error status. ResponseParser
    /// then receives JSON in the same shape as a server reply instead of an exception.
    /// </summary>
    protected const string FAILED_CONNECTION_SERVER_RESPONSE = "{\"value\":\"failed\",\"details\":\"connection error\",\"delay\":-1}";

    /// <summary>
    /// Set by Awake to the active instance. ApiCall.UrlSetter and DelayedQuit read it without a
    /// null check, so it must be set before any relative ApiCall is built.
    /// </summary>
    public static Statistics statistics { get; protected set; }

    /// <summary>
    /// Starts with an empty handler, so the delegate is not null when raised with no subscribers.
    /// Quit raises it on the main thread and waits for it before calling Application.Quit.
    /// </summary>
    public static event Action OnFinalizingBefore = () => { };

    /// <summary>
    /// DelayedQuit raises this directly, without a null check. The empty initial handler covers the
    /// case where nothing has subscribed.
    /// </summary>
    public static event Action OnDelayedQuitPressed = () => { };

    /// <summary>
    /// Only SetBaseUrl reads this field and server. Changing either at run time has no effect on
    /// BASE_URL until SetBaseUrl runs again.
    /// </summary>
    [SerializeField] protected ServerAddressType serverAddressType;
    [SerializeField] private Server server;

    /// <summary>
    /// Maps the server setting to one of the host constants below. The default branch is reached
    /// only by enum values outside the declared ones, and it falls back to PRODUCTION_URL.
    /// </summary>
    protected string getProductionUrl
    {
        get
        {
            switch (server)
            {
                case Server.RussianMain:
                    return PRODUCTION_URL;
                case Server.Kazakhstan:
                    return KAZAKHSTAN_PRODUCTION_URL;
                case Server.Japan:
                    return JAPAN_PRODUCTION_URL;
                case Server.RussianIp:
                    return PRODUCTION_IP_URL;
                case Server.Localhost:
                    return Localhost;
                case Server.GSP_TEST:
                    return GSP_TEST_URL;
                default:
                    return PRODUCTION_URL;
            }
        }
    }
    /// <summary>
    /// Computed by SetBaseUrl. ApiCall resolves relative paths against it in its constructor, so a
    /// call built before a later SetBaseUrl keeps the older address.
    /// </summary>
    public string BASE_URL { get; protected set; }

    private static int ANDROID_HTTPS_VALID_SDK_VERSION = 25;

    private const int INITIAL_THREAD_POOL_THREADS = 3;
    private const int MAX_THREAD_POOL_THREADS = 30;

    /// <summary>
    /// Used as a concurrent set: only the keys are read, and each entry is added with value 0.
    /// Every semaphore wait and network call registers its source here, so CancelAllWebRequests can
    /// cancel them from any thread.
    /// </summary>
    private readonly ConcurrentDictionary<CancellationTokenSource, byte> tokenSources =
        new ConcurrentDictionary<CancellationTokenSource, byte>();

    /// <summary>
    /// Starts with 3 free slots and a ceiling of 30, and only Release raises the count. While every
    /// wait is matched by one release, at most three calls run at once. Example: if four
    /// SendInThreadPool calls start together, the fourth waits in WaitAsync until one of the first
    /// three reaches its finally block.
    /// </summary>
    private readonly SemaphoreSlim concurrencySemaphore =
        new SemaphoreSlim(INITIAL_THREAD_POOL_THREADS, MAX_THREAD_POOL_THREADS);

    /// <summary>
    /// Reads android.os.Build.VERSION.SDK_INT through AndroidJavaClass. The using block disposes
    /// the Java class reference after the static read.
    /// </summary>
    private int getAndroidSDKVersion()
    {
        using (AndroidJavaClass version = new AndroidJavaClass("android.os.Build$VERSION"))
        {
            return version.GetStatic<int>("SDK_INT");
        }
    }

    private const string TWO_DOTS = ":";
    private const string PROTOCOL_HTTP = "http://";
    private const string PROTOCOL_HTTPS = "https://";
    public const string PRODUCTION_URL = "main-server.example";
    public const string KAZAKHSTAN_PRODUCTION_URL = "kz.main-server.example";
    public const string PRODUCTION_IP_URL = "203.0.113.18";
    public const string GSP_TEST_URL= "test.main-server.example";
    /// <summary>
    /// Japan Address
    /// </summary>
    public const string JAPAN_PRODUCTION_URL = "jp-server.example";
    public const string Localhost = "127.0.0.1";
    /// <summary>
    /// Appended only to http addresses, by GetHttpUrl; https addresses carry no explicit port. The
    /// value is kept as a string and concatenated as is.
    /// </summary>
    [SerializeField] private string serverPort = "8080";

    protected void SetBaseUrl()
    {
        var productionUrl = getProductionUrl;

        // Windows 7 does not support https, use http
        if (SystemInfo.operatingSystem.Contains("Windows 7"))
        {
            // The operating system check runs before the switch. On those systems the Https
            // setting is ignored and the port is appended.
            BASE_URL = GetHttpUrl(productionUrl);
            return;
        }

        switch (serverAddressType)
        {
            case ServerAddressType.Https:
                BASE_URL = GetHttpsUrl(productionUrl);
                break;
            case ServerAddressType.Http:
                BASE_URL = GetHttpUrl(productionUrl);
                break;
            default:
                // Reached only for a serverAddressType other than Https or Http. It stores the
                // PRODUCTION_URL host with neither protocol nor port, whatever the server setting.
                BASE_URL = PRODUCTION_URL;
                break;
        }
    }

    protected string GetFullUrl(string path)
    {
        return BASE_URL + path;
    }

    protected string GetHttpUrl(string address)
    {
        return PROTOCOL_HTTP + address + TWO_DOTS + serverPort;
    }

    protected string GetHttpsUrl(string address)
    {
        return PROTOCOL_HTTPS + address;
    }

    /// <summary>
    /// Parsed from Application.version by UpdateVersionData during Awake.
    /// </summary>
    public Versions.Version AppVersion { get; private set; }

    public string ServerAddressTypeString { get => serverAddressType.ToString(); }
    public string ServerString { get => server.ToString(); }
    public string ServerPortString { get => serverPort.ToString(); }

    /// <summary>
    /// The server setting points at a server on this machine.
    /// </summary>
    public static bool LocalServer => statistics != null && statistics.server == Server.Localhost;

    /// <summary>
    /// The first four values map to HTTP verbs and produce a text body for ResponseParser.
    /// GetResource downloads into ApiCall.fileStream and SendResource uploads ApiCall.resource;
    /// both invoke the callbacks themselves.
    /// </summary>
    public enum HttpMethod
    {
        GET,
        DELETE,
        POST,
        PUT,
        GetResource,
        SendResource
    }

    public enum Server
    {
        RussianMain,
        Kazakhstan,
        Japan,
        RussianIp,
        Localhost,
        GSP_TEST
    }

    public enum ServerAddressType
    {
        Https,
        Http
    }

    /// <summary>
    /// Carries one request and its callbacks through the send pipeline. The constructors differ
    /// only in which fields they fill, while the HttpMethod decides which fields are read. The four
    /// verbs use request and product, GetResource uses filePath and fileStream, SendResource uses
    /// resource and callbackUploadPosition, and all of them add webRequestHeaders when it is set.
    /// </summary>
    public class ApiCall<T> where T : BaseResponse
    {
        /// <summary>
        /// Resolved once in the constructor through UrlSetter, so it keeps the BASE_URL that was
        /// current at that moment.
        /// </summary>
        public readonly string url;
        public string filePath;
        public HttpMethod method;

        public string request;
        public Action<T> okCallBack;
        public Action<T, ResponseParser.BadResponseStatus> noOkCallBack;

        /// <summary>
        /// Receives the running count of bytes read from resource after each chunk that
        /// SendResource writes.
        /// </summary>
        public Action<long> callbackUploadPosition;
        public byte[] resource;

        /// <summary>
        /// GetResource rewinds this stream, overwrites it, trims it and then closes it on its
        /// success path and in each of its catch blocks.
        /// </summary>
        public FileStream fileStream;

        /// <summary>
        /// Passed to AuthorizationController.GetAuthorizationHeaders by the four verb senders.
        /// Constructors that do not take a product leave it null.
        /// </summary>
        public string product;

        public WebRequestHeader[] webRequestHeaders;

        /// <summary>
        /// Raw reply text written by SendAndCallback before parsing. It stays unset for GetResource
        /// and SendResource.
        /// </summary>
        public string response;

        public ApiCall(string url, HttpMethod method, string request, Action<T> okCallBack)
        {
            this.url = UrlSetter(url);
            this.method = method;
            this.request = request;
            this.okCallBack = okCallBack;
        }
        public ApiCall(string url, HttpMethod method, string request, Action<T> okCallBack, Action<T, ResponseParser.BadResponseStatus> noOkCallBack)
        {
            this.url = UrlSetter(url);
            this.method = method;
            this.request = request;
            this.okCallBack = okCallBack;
            this.noOkCallBack = noOkCallBack;
        }
        public ApiCall(string url, HttpMethod method, string filePath, FileStream fileStream, Action<T> okCallBack)
        {
            this.url = UrlSetter(url);
            this.method = method;
            this.filePath = filePath;
            this.fileStream = fileStream;
            this.okCallBack = okCallBack;
        }
        public ApiCall(string url, HttpMethod method, string filePath, FileStream fileStream, Action<T> okCallBack, Action<T, ResponseParser.BadResponseStatus> noOkCallBack)
        {
            this.url = UrlSetter(url);
            this.method = method;
            this.filePath = filePath;
            this.fileStream = fileStream;
            this.okCallBack = okCallBack;
            this.noOkCallBack = noOkCallBack;
        }
        public ApiCall(string url, HttpMethod method, string request, string product, Action<T> okCallBack, Action<T, ResponseParser.BadResponseStatus> noOkCallBack)
        {
            this.url = UrlSetter(url);
            this.method = method;
            this.request = request;
            this.product = product;
            this.okCallBack = okCallBack;
            this.noOkCallBack = noOkCallBack;
        }
        public ApiCall(string url, HttpMethod method, string request,  Action<T> okCallBack, 
                       Action<T, ResponseParser.BadResponseStatus> noOkCallBack, string product)
        {
            this.url = UrlSetter(url);
            this.method = method;
            this.okCallBack = okCallBack;
            this.noOkCallBack = noOkCallBack;
            this.request = request;
            this.product = product;
        }
        public ApiCall(string url, HttpMethod method, Action<T> okCallBack)
        {
            this.url = UrlSetter(url);
            this.method = method;
            this.okCallBack = okCallBack;
        }
        public ApiCall(string url, HttpMethod method, Action<T> okCallBack, string product)
        {
            this.url = UrlSetter(url);
            this.method = method;
            this.okCallBack = okCallBack;
            this.product = product;
        }
        public ApiCall(string url, HttpMethod method, Action<T> okCallBack, Action<T, ResponseParser.BadResponseStatus> noOkCallBack)
        {
            this.url = UrlSetter(url);
            this.method = method;
            this.okCallBack = okCallBack;
            this.noOkCallBack = noOkCallBack;
        }
        /// <summary>
        /// Used for uploads: SendResource sends resource as the body and reports progress through
        /// callbackUploadPosition.
        /// </summary>
        public ApiCall(string url, HttpMethod method, byte[] resource, Action<T> okCallBack, Action<T, ResponseParser.BadResponseStatus> noOkCallBack, Action<long> callbackUploadPosition, string filePath)
        {
            this.url = UrlSetter(url);
            this.method = method;
            this.resource = resource;
            this.callbackUploadPosition = callbackUploadPosition;
            this.filePath = filePath;
            this.okCallBack = okCallBack;
            this.noOkCallBack = noOkCallBack;
        }

        /// <summary>
        /// Flushes buffered writes before closing, so the downloaded bytes reach the file.
        /// GetResource calls this after a successful download and first thing in each catch.
        /// </summary>
        public async Task CloseFileStream()
        {
            await fileStream.FlushAsync();
            fileStream.Close();
        }

        /// <summary>
        /// Any string containing :// is taken as an absolute URL. Anything else is appended to the
        /// static instance's BASE_URL, so statistics must already be set.
        /// </summary>
        private static string UrlSetter(string url)
        {
            if (!url.Contains("://"))
                return statistics.GetFullUrl(url);
            else
                return url;
        }
    }

    [Serializable]
    public class WebRequestHeader : Pair
    {
        public WebRequestHeader(string key, string value) : base(key, value) { }
        /// <summary>
        /// Joins the new value to the current one with the $&amp; separator. Example: key k with
        /// value a, after AddValue(b), is sent as the header k:a$&amp;b.
        /// </summary>
        public void AddValue(string value)
        {
            this.value = this.value + "$&" + value;
        }
        public override string ToString()
        {
            return key + ":" + value;
        }
    }

    /// <summary>
    /// Registered globally in Awake and per request in GetRequestWithAuth, and it accepts at once
    /// when there are no SslPolicyErrors. Otherwise, for each chain status other than
    /// OfflineRevocation, it switches the chain to online revocation checks over the entire chain.
    /// It also sets a one-minute retrieval timeout and every X509VerificationFlags option, then
    /// rebuilds the chain. Any failed rebuild makes the result false. If every status is
    /// OfflineRevocation, or there are no statuses, the result stays true.
    /// </summary>
    public bool MyRemoteCertificateValidationCallback(System.Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
        bool isOk = true;
        // If there are errors in the certificate chain, look at each error to determine the cause.
        if (sslPolicyErrors != System.Net.Security.SslPolicyErrors.None)
        {
            foreach (System.Security.Cryptography.X509Certificates.X509ChainStatus status in chain.ChainStatus)
            {
                if (status.Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.OfflineRevocation)
                {
                    chain.ChainPolicy.RevocationFlag = System.Security.Cryptography.X509Certificates.X509RevocationFlag.EntireChain;
                    chain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.Online;
                    chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                    chain.ChainPolicy.VerificationFlags = System.Security.Cryptography.X509Certificates.X509VerificationFlags.AllFlags;

                    var checkResult = chain.Build((System.Security.Cryptography.X509Certificates.X509Certificate2)certificate);
                    if (!checkResult)
                        isOk = false;
                }
            }
            return isOk;
        }
        return true;
    }

    /// <summary>
    /// Because this is async void, callers cannot await it. It waits for the OnFinalizingBefore
    /// handlers to finish on the main thread before asking Unity to quit.
    /// </summary>
    public static async void Quit()
    {
        await MainThreadInvoker.InvokeAsync(() => OnFinalizingBefore?.Invoke());
        
        Application.Quit();
    }

    /// <summary>
    /// Finishes the current Android activity directly through JNI, without raising
    /// OnFinalizingBefore as Quit does.
    /// </summary>
    public static void AndroidQuit()
    {
        new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("finish");
    }

    /// <summary>
    /// Whole seconds since the Unix epoch in UTC. The cast drops the fraction, so 12.9 seconds
    /// becomes 12.
    /// </summary>
    public static long TimeStampNow => (long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;

    /// <summary>
    /// These setters only change the fields. BASE_URL reflects the new values only after SetBaseUrl
    /// runs again.
    /// </summary>
    public void SetServerAddressType(ServerAddressType type) => serverAddressType = type;
    
    public void SetServer(Server server) => this.server = server;
    
    public void SetPort(string port) => serverPort = port;

    /// <summary>
    /// The first instance claims statistics. A later instance replaces it only when
    /// PreloaderContent.outOfAccount is true; otherwise it destroys its own GameObject and returns
    /// before any setup. Only an instance that claims statistics computes BASE_URL, reads the
    /// version and installs the process-wide network settings.
    /// </summary>
    void Awake()
    {
        if(statistics == null)
        {
            statistics = this;
        }
        else if(PreloaderContent.outOfAccount == true)
        {
          statistics = this;
        }    
        else
        {
            Destroy(gameObject);
            return;
        }

        SetBaseUrl();
        UpdateVersionData();

        // Raises the per-host connection limit, so parallel requests to the same server are not
        // held back by ServicePointManager. This limit and the validation callback apply to the
        // whole process.
        System.Net.ServicePointManager.DefaultConnectionLimit = 200;
        System.Net.ServicePointManager.ServerCertificateValidationCallback = MyRemoteCertificateValidationCallback;
    }

    /// <summary>
    /// Stops TimeChecker, then cancels every registered token. This ends queued semaphore waits and
    /// any network waits that observe the token.
    /// </summary>
    void OnDestroy()
    {
        Stop();
        CancelAllWebRequests();
    }

    /// <summary>
    /// Each source is registered before use and must be passed to RemoveTokenSource when its wait
    /// ends. Otherwise it stays in the set until CancelAllWebRequests clears it.
    /// </summary>
    private CancellationTokenSource CreateTokenSource()
    {
        CancellationTokenSource tokenSource = new CancellationTokenSource();

        tokenSources.TryAdd(tokenSource, 0);

        return tokenSource;
    }

    private void RemoveTokenSource(CancellationTokenSource tokenSource)
    {
        tokenSources.TryRemove(tokenSource, out var _);
    }

    /// <summary>
    /// Cancels each registered source and then empties the set. Later RemoveTokenSource calls for
    /// those sources find nothing and do nothing. A cancelled semaphore wait makes
    /// WaitThreadsSemaphore return false.
    /// </summary>
    private void CancelAllWebRequests()
    {
        foreach (var tokenSource in tokenSources)
        {
            tokenSource.Key.Cancel();
        }

        tokenSources.Clear();
    }

    /// <summary>
    /// Used by the four verb senders. GetResource and SendResource create plain requests without
    /// these authorization headers. This method also asks for gzip decompression of the reply.
    /// </summary>
    protected HttpWebRequest GetRequestWithAuth(string url, string product)
    {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
        request.AutomaticDecompression = DecompressionMethods.GZip;

        request.ServerCertificateValidationCallback += MyRemoteCertificateValidationCallback;

        var headers = AuthorizationController.Instance.GetAuthorizationHeaders(product);

        AddHeaders(request, headers);

        return request;
    }

    /// <summary>
    /// Adds each header through its name:value string. A null array would throw in foreach, which
    /// is why callers pass an empty array when webRequestHeaders is null.
    /// </summary>
    private void AddHeaders(HttpWebRequest request, WebRequestHeader[] headers)
    {
        foreach (var header in headers)
        {
            request.Headers.Add(header.ToString());
        }
    }

    /// <summary>
    /// Registers a token for the wait, so CancelAllWebRequests can abandon queued calls. On
    /// cancellation it returns false, and the caller returns without any callback and without
    /// Release, because no slot was taken.
    /// </summary>
    private async Task<bool> WaitThreadsSemaphore()
    {
        var tokenSource = CreateTokenSource();
        try
        {
            await concurrencySemaphore.WaitAsync(tokenSource.Token);
        }
        catch(OperationCanceledException e)
        {
            RemoveTokenSource(tokenSource);
            return false;
        }
        RemoveTokenSource(tokenSource);
        return true;
    }

    /// <summary>
    /// This is async void, so the caller only starts the work. Once a slot is acquired, the request
    /// runs through SafeTaskRunner and the finally block returns the slot on every outcome. An
    /// exception escaping SendAndCallback is logged and reported through noOkCallBack with
    /// UnexpectedError, invoked directly rather than through MainThreadInvoker.
    /// </summary>
    public async void SendInThreadPool<T>(ApiCall<T> apiCall) where T : BaseResponse, new()
    {
        if (!await WaitThreadsSemaphore())
        {
            return;
        }

        SafeTaskRunner.Run(async () =>
        {
            try
            {
                await SendAndCallback(apiCall);
            }
            catch (Exception e)
            {
                Debug.LogError("error executing call to " + apiCall.url + " error: " + e.Message);
                apiCall.noOkCallBack?.Invoke(ResponseParser.GetWrongBadResponse<T>(), ResponseParser.BadResponseStatus.UnexpectedError);
            }
            finally
            {
                concurrencySemaphore.Release();
            }
        });
    }

    /// <summary>
    /// Same flow as SendInThreadPool, but SendAndCallback converts the reply text with the supplied
    /// parse function.
    /// </summary>
    public async void SendInThreadPoolWithCustomParsing<T>(ApiCall<T> apiCall, Func<string, T> parse) where T : BaseResponse, new()
    {
        if (!await WaitThreadsSemaphore())
        {
            return;
        }

        SafeTaskRunner.Run(async () =>
        {
            try
            {
                await SendAndCallback(apiCall, parse);
            }
            catch (Exception e)
            {
                Debug.LogError("error executing call to " + apiCall.url + " error: " + e.Message);
                apiCall.noOkCallBack?.Invoke(ResponseParser.GetWrongBadResponse<T>(), ResponseParser.BadResponseStatus.UnexpectedError);
            }
            finally
            {
                concurrencySemaphore.Release();
            }
        });
    }

    /// <summary>
    /// Awaitable form: the caller resumes after SendAndCallback, including its awaited
    /// MainThreadInvoker step, has completed, and the slot is released in finally. If the semaphore
    /// wait is cancelled, it returns without a callback.
    /// </summary>
    public async Task SendInThreadPoolWithAwaiting<T>(ApiCall<T> apiCall) where T : BaseResponse, new()
    {
        if (!await WaitThreadsSemaphore())
        {
            return;
        }

        try
        {
            await Task.Run(async () => await SendAndCallback(apiCall));
        }
        catch (Exception e)
        {
            Debug.LogError("error executing call to " + apiCall.url + " error: " + e.Message);
            apiCall.noOkCallBack?.Invoke(ResponseParser.GetWrongBadResponse<T>(), ResponseParser.BadResponseStatus.UnexpectedError);
        }
        finally
        {
            concurrencySemaphore.Release();
        }
    }

    /// <summary>
    /// Awaitable form of SendInThreadPoolWithCustomParsing, with the same slot handling as
    /// SendInThreadPoolWithAwaiting.
    /// </summary>
    public async Task SendInThreadPoolWithAwaitingAndCustomParsing<T>(ApiCall<T> apiCall, Func<string, T> parse) where T : BaseResponse, new()
    {
        if (!await WaitThreadsSemaphore())
        {
            return;
        }

        try
        {
            await Task.Run(async () => await SendAndCallback(apiCall, parse));
        }
        catch (Exception e)
        {
            Debug.LogError("error executing call to " + apiCall.url + " error: " + e.Message);
            apiCall.noOkCallBack?.Invoke(ResponseParser.GetWrongBadResponse<T>(), ResponseParser.BadResponseStatus.UnexpectedError);
        }
        finally
        {
            concurrencySemaphore.Release();
        }
    }

    /// <summary>
    /// Chooses a sender by method. The four verbs store their text in apiCall.response and fall
    /// through to parsing, while GetResource and SendResource return early because they invoke the
    /// callbacks themselves. An unknown method is logged and no callback runs.
    /// </summary>
    private async Task SendAndCallback<T>(ApiCall<T> apiCall) where T : BaseResponse, new()
    {
        Debug.Log("Call in task: " + apiCall.url +" method: "+ apiCall.method.ToString());

        switch (apiCall.method)
        {
            case HttpMethod.GET:
                apiCall.response = await SendGetApiCall(apiCall);
                break;
            case HttpMethod.DELETE:
                apiCall.response = await SendDelApiCall(apiCall);
                break;
            case HttpMethod.POST:
                apiCall.response = await SendPostApiCall(apiCall);
                break;
            case HttpMethod.PUT:
                apiCall.response = await SendPutApiCall(apiCall);
                break;
            case HttpMethod.GetResource:
                await GetResource(apiCall);
                return;
            case HttpMethod.SendResource:
                await SendResource(apiCall);
                return;
            default:
                Debug.LogError("Unknown http method");
                return;
        }

        Debug.Log("ApiCall: " + apiCall.url + " response: " + apiCall.response);
        // The first handler receives a failure status and reports a bad response built from it.
        // The second receives the ok response. The third receives a parsed response that is not
        // ok, which is passed on with ResponseCorrect.
        await MainThreadInvoker.InvokeAsync(() => ResponseParser.Parse<T>(
            apiCall.response,
            status =>
            {
                Debug.LogError("Bad response from: " + apiCall.url + " status: " + status.ToString());
                apiCall.noOkCallBack?.Invoke(ResponseParser.GetBadResponse<T>(status), status);
            },
            okResp => 
            { 
                apiCall.okCallBack?.Invoke(okResp); 
            },
            noOk =>
            {
                Debug.LogError("Response noOk from: " + apiCall.url + " details: " + noOk.details);
                apiCall.noOkCallBack?.Invoke(noOk, ResponseParser.BadResponseStatus.ResponseCorrect);
            }));
    }

    /// <summary>
    /// Same dispatch as the other overload, but it hands parse to ResponseParser.Parse to turn the
    /// text into T before the ok and not-ok handlers run.
    /// </summary>
    private async Task SendAndCallback<T>(ApiCall<T> apiCall, Func<string, T> parse) where T : BaseResponse, new()
    {
        Debug.Log("Call in task: " + apiCall.url + " method: " + apiCall.method.ToString());

        switch (apiCall.method)
        {
            case HttpMethod.GET:
                apiCall.response = await SendGetApiCall(apiCall);
                break;
            case HttpMethod.DELETE:
                apiCall.response = await SendDelApiCall(apiCall);
                break;
            case HttpMethod.POST:
                apiCall.response = await SendPostApiCall(apiCall);
                break;
            case HttpMethod.PUT:
                apiCall.response = await SendPutApiCall(apiCall);
                break;
            case HttpMethod.GetResource:
                await GetResource(apiCall);
                return;
            case HttpMethod.SendResource:
                await SendResource(apiCall);
                return;
            default:
                Debug.LogError("Unknown http method");
                return;
        }

        Debug.Log("ApiCall: " + apiCall.url + " response: " + apiCall.response);
        await MainThreadInvoker.InvokeAsync(() => ResponseParser.Parse(
            apiCall.response,
            status =>
            {
                Debug.LogError("Bad response from: " + apiCall.url + " status: " + status.ToString());
                apiCall.noOkCallBack?.Invoke(ResponseParser.GetBadResponse<T>(status), status);
            },
            parse,
            okResp =>
            {
                Debug.Log("Good response from: " + apiCall.url);
                apiCall.okCallBack?.Invoke(okResp);
            },
            noOk =>
            {
                Debug.LogError("Response noOk from: " + apiCall.url + " details: " + noOk.details);
                apiCall.noOkCallBack?.Invoke(noOk, ResponseParser.BadResponseStatus.ResponseCorrect);
            }));
    }

    /// <summary>
    /// Writes apiCall.request as a JSON body and reads the reply as text. Failures inside the try
    /// do not propagate. An HTTP error status yields the server's error body through GetErrorBody,
    /// and any other failure yields FAILED_CONNECTION_SERVER_RESPONSE.
    /// </summary>
    private async Task<string> SendPostApiCall<T>(ApiCall<T> apiCall) where T : BaseResponse
    {
        var request = GetRequestWithAuth(apiCall.url, apiCall.product);

        request.ContentType = "application/json";
        request.Method = "POST";

        WebRequestHeader[] headers = apiCall.webRequestHeaders ?? new WebRequestHeader[0];

        // Call-specific headers are added after the authorization headers from GetRequestWithAuth.
        AddHeaders(request, headers);

        string res = "";

        CancellationTokenSource tokenSource = CreateTokenSource();

        try
        {
            // The registered token lets CancelAllWebRequests interrupt the waits for both the
            // request stream and the response.
            Stream requestStream = await request.GetRequestStreamAsync(tokenSource.Token);

            using (StreamWriter streamWriter = new StreamWriter(requestStream))
            {
                // StreamWriter uses UTF-8 by default. The body is written and the request stream
                // closed before GetResponseAsync, which HttpWebRequest requires before it returns
                // the reply.
                await streamWriter.WriteAsync(apiCall.request);
                await streamWriter.FlushAsync();
                streamWriter.Close();
            }

            using (HttpWebResponse response = await request.GetResponseAsync(tokenSource.Token))
            {
                using (var stream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        res = await reader.ReadToEndAsync();
                    }
                }
            }
        }
        catch (WebException webException)
        {
            Debug.LogError($"Url: {apiCall.url} A WebException has been caught. (SendPost): {webException.ToString()}");
            // ProtocolError means the server answered with an error status. Its body is read and
            // passed on, so the parser sees the server's own error text.
            if (webException.Status == WebExceptionStatus.ProtocolError)
            {
                Debug.LogError("The server returned protocol error (SendPost)");
                res = await GetErrorBody(webException);
            }
            else
            {
                res = FAILED_CONNECTION_SERVER_RESPONSE;
            }
        }
        catch (Exception exception)
        {
            Debug.LogError($"Url: {apiCall.url} Error sending Post {exception.Message}");
            res = FAILED_CONNECTION_SERVER_RESPONSE;
        }

        // Reached on every path through the try, because both catch blocks assign res instead of
        // rethrowing.
        RemoveTokenSource(tokenSource);


        return res;
    }

    /// <summary>
    /// Same flow as SendPostApiCall, with the PUT verb.
    /// </summary>
    private async Task<string> SendPutApiCall<T>(ApiCall<T> apiCall) where T : BaseResponse
    {
        var request = GetRequestWithAuth(apiCall.url, apiCall.product);

        request.ContentType = "application/json";
        request.Method = "PUT";

        WebRequestHeader[] headers = apiCall.webRequestHeaders ?? new WebRequestHeader[0];

        AddHeaders(request, headers);

        CancellationTokenSource tokenSource = CreateTokenSource();

        string res = "";
        try
        {
            Stream requestStream = await request.GetRequestStreamAsync(tokenSource.Token);

            using (StreamWriter streamWriter = new StreamWriter(requestStream))
            {
                await streamWriter.WriteAsync(apiCall.request);
                await streamWriter.FlushAsync();
                streamWriter.Close();
            }

            using (HttpWebResponse response = await request.GetResponseAsync(tokenSource.Token))
            {
                using (var stream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        res = await reader.ReadToEndAsync();
                    }
                }
            }
        }
        catch (WebException webException)
        {
            Debug.LogError("A WebException has been caught. (SendPut): " + webException.ToString() + " Url: " + apiCall.url);
            if (webException.Status == WebExceptionStatus.ProtocolError)
            {
                Debug.LogError("The server returned protocol error (SendPut)");
                res = await GetErrorBody(webException);
            }
            else
            {
                res = FAILED_CONNECTION_SERVER_RESPONSE;
            }
        }
        catch (Exception exception)
        {
            Debug.LogError($"Url: {apiCall.url} Error sending PUT {exception.Message}");
            res = FAILED_CONNECTION_SERVER_RESPONSE;
        }

        RemoveTokenSource(tokenSource);

        return res;
    }

    /// <summary>
    /// HttpWebRequest defaults to GET, so no method is set and no body is written. Request creation
    /// sits inside the try, so a failure while building the request also yields
    /// FAILED_CONNECTION_SERVER_RESPONSE.
    /// </summary>
    private async Task<string> SendGetApiCall<T>(ApiCall<T> apiCall) where T : BaseResponse
    {
        CancellationTokenSource tokenSource = CreateTokenSource();

        string res = "";

        try
        {
            HttpWebRequest request = GetRequestWithAuth(apiCall.url, apiCall.product);
            var headers = apiCall.webRequestHeaders ?? new WebRequestHeader[0];

            AddHeaders(request, headers);

            using (HttpWebResponse response = await request.GetResponseAsync(tokenSource.Token))
            {
                using (var stream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        res = await reader.ReadToEndAsync();
                    }
                }
            }
        }
        catch (WebException webException)
        {
            Debug.LogError($"Url: {apiCall.url} A WebException has been caught. (SendGet): " + webException.ToString());
            if (webException.Status == WebExceptionStatus.ProtocolError)
            {
                Debug.LogError("The server returned protocol error (SendGet)");
                res = await GetErrorBody(webException);
            }
            else
            {
                res = FAILED_CONNECTION_SERVER_RESPONSE;
            }
        }
        catch (Exception exception)
        {
            Debug.LogError($"Url: {apiCall.url} Exception in an effort (SendGet): " + exception.ToString());
            res = FAILED_CONNECTION_SERVER_RESPONSE;
        }

        RemoveTokenSource(tokenSource);


        return res;
    }

    /// <summary>
    /// Same flow as SendGetApiCall, with the DELETE verb and no body.
    /// </summary>
    private async Task<string> SendDelApiCall<T>(ApiCall<T> apiCall) where T : BaseResponse
    {
        CancellationTokenSource tokenSource = CreateTokenSource();

        string res = "";

        try
        {
            HttpWebRequest request = GetRequestWithAuth(apiCall.url, apiCall.product);
            request.Method = "DELETE";
            var headers = apiCall.webRequestHeaders ?? new WebRequestHeader[0];

            AddHeaders(request, headers);


            using (HttpWebResponse response = await request.GetResponseAsync(tokenSource.Token))
            {
                using (var stream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        res = await reader.ReadToEndAsync();
                    }
                }
            }
        }
        catch (WebException webException)
        {
            Debug.LogError($"Url: {apiCall.url} A WebException has been caught. (SendGet): " + webException.ToString());
            if (webException.Status == WebExceptionStatus.ProtocolError)
            {
                Debug.LogError("The server returned protocol error (SendGet)");
                res = await GetErrorBody(webException);
            }
            else
            {
                res = FAILED_CONNECTION_SERVER_RESPONSE;
            }
        }
        catch (Exception exception)
        {
            Debug.LogError($"Url: {apiCall.url} Exception in an effort (SendGet): " + exception.ToString());
            res = FAILED_CONNECTION_SERVER_RESPONSE;
        }

        RemoveTokenSource(tokenSource);


        return res;
    }


    /// <summary>
    /// Chunk sizes in bytes: downloads read 1000 bytes at a time and uploads write 10000 bytes at a
    /// time.
    /// </summary>
    public const int RES_BUFFER_SIZE = 1000;
    public const int RES_BIG_BUFFER_SIZE = 10000;
    /// <summary>
    /// Streams the response body straight into apiCall.fileStream. The file is registered with
    /// ValidationBrokenFiles before the download and removed from it only after the stream has been
    /// trimmed and closed. On web or IO errors it is deleted through
    /// DeleteDownloadableFileInMainThread. okCallBack gets a default ok response, because there is
    /// no text to parse.
    /// </summary>
    private async Task GetResource<T>(ApiCall<T> apiCall) where T : BaseResponse, new()
    {
        ValidationBrokenFiles.Instance.AddDownloadableFile(apiCall.filePath);
        CancellationTokenSource tokenSource = CreateTokenSource();

        try
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(apiCall.url);
            request.AllowReadStreamBuffering = false;

            WebRequestHeader[] headers = apiCall.webRequestHeaders ?? new WebRequestHeader[0];

            AddHeaders(request, headers);

            using (HttpWebResponse response = await request.GetResponseAsync(tokenSource.Token))
            {
                using (BufferedStream stream = new BufferedStream(response.GetResponseStream(), RES_BUFFER_SIZE))
                {
                    // Rewinds the stream, so an existing file is overwritten from its start.
                    apiCall.fileStream.Position = 0;
                    byte[] buffer = new byte[RES_BUFFER_SIZE];

                    // The loop actually ends when ReadAsync returns 0 at the end of the body;
                    // CanRead stays true while the stream is open.
                    while (stream.CanRead)
                    {
                        var len = await stream.ReadAsync(buffer, 0, RES_BUFFER_SIZE, tokenSource.Token);
                        if (len == 0)
                            break;

                        await apiCall.fileStream.WriteAsync(buffer, 0, len, tokenSource.Token);
                    }

                    // Cuts off bytes left from older, longer content. Example: a 5000-byte file
                    // overwritten by a 3000-byte download ends at Position 3000 and is truncated
                    // to 3000 bytes.
                    apiCall.fileStream.SetLength(apiCall.fileStream.Position);
                    await apiCall.CloseFileStream();

                    ValidationBrokenFiles.Instance.RemoveDownloadableFile(apiCall.filePath);

                    await MainThreadInvoker.InvokeAsync(() => 
                    {
                        apiCall.okCallBack?.Invoke(ResponseParser.GetDefaultOkResponse<T>());
                    });
                }
            }
        }
        catch (WebException webException)
        {
            // In each catch the stream is closed first, releasing the file handle before the file
            // is passed to DeleteDownloadableFileInMainThread.
            await apiCall.CloseFileStream();

            Debug.LogError($"A WebException has been caught. (GetResource): " + webException.ToString() + $" Url: {apiCall.url}");
            ValidationBrokenFiles.Instance.DeleteDownloadableFileInMainThread(apiCall.filePath);

            await MainThreadInvoker.InvokeAsync(() =>
            {
                apiCall.noOkCallBack?.Invoke(ResponseParser.GetWebExceptionResponse<T>(), ResponseParser.BadResponseStatus.WebException);
            });
        }
        catch (IOException error)
        {
            await apiCall.CloseFileStream();

            Debug.LogError("Tried to get resource: " + apiCall.fileStream.Name +
            ". Failed. IOException: " + error?.ToString());
            ValidationBrokenFiles.Instance.DeleteDownloadableFileInMainThread(apiCall.filePath);

            await MainThreadInvoker.InvokeAsync(() =>
            {
                apiCall.noOkCallBack?.Invoke(ResponseParser.GetWrongBadResponse<T>(), ResponseParser.BadResponseStatus.IOException);
            });
        }
        catch (Exception exception)
        {
            await apiCall.CloseFileStream();

            Debug.LogError("Exception in an effort (GetResource): " + exception.ToString() + $" Url: {apiCall.url}");

            await MainThreadInvoker.InvokeAsync(() =>
            {
                apiCall.noOkCallBack?.Invoke(ResponseParser.GetWrongBadResponse<T>(), ResponseParser.BadResponseStatus.UnexpectedError);
            });
        }

        RemoveTokenSource(tokenSource);
    }

    /// <summary>
    /// Uploads apiCall.resource as a PUT body in 10000-byte chunks and reports progress on the main
    /// thread after each chunk. Example: a 25000-byte resource is written as 10000, 10000 and 5000
    /// bytes, and callbackUploadPosition receives 10000, 20000 and 25000. The reply body is
    /// discarded, and success is reported with a default ok response.
    /// </summary>
    private async Task SendResource<T>(ApiCall<T> apiCall) where T : BaseResponse, new()
    {
        Debug.Log($"Call for send resource, Url = {apiCall.url}");
        CancellationTokenSource tokenSource = CreateTokenSource();

        try
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(apiCall.url);
            request.Method = "PUT";
            request.AllowWriteStreamBuffering = false;
            // With write buffering off, HttpWebRequest needs ContentLength before the request
            // stream is opened, and the number of bytes written has to match it.
            request.ContentLength = apiCall.resource.Length;

            WebRequestHeader[] headers = apiCall.webRequestHeaders ?? new WebRequestHeader[0];

            AddHeaders(request, headers);


            using (Stream dataStream = await request.GetRequestStreamAsync(tokenSource.Token))
            {
                byte[] buffer = new byte[RES_BIG_BUFFER_SIZE];
                using (BufferedStream readStream = new BufferedStream(new MemoryStream(apiCall.resource)))
                {
                    int len;

                    while ((len = await readStream.ReadAsync(buffer, 0, buffer.Length, tokenSource.Token)) > 0)
                    {                      
                        await dataStream.WriteAsync(buffer, 0, len, tokenSource.Token);

                        // Each chunk waits for the progress callback to finish on the main thread
                        // before the next read and write.
                        await MainThreadInvoker.InvokeAsync(() =>
                        {
                            apiCall.callbackUploadPosition?.Invoke(readStream.Position);
                        });
                    }

                    readStream.Close();
                }

                await dataStream.FlushAsync(tokenSource.Token);
                dataStream.Close();
            }

            // Awaiting the response completes the upload. An HTTP error status surfaces here as a
            // WebException, which the catch below reports.
            using (WebResponse response = await request.GetResponseAsync())
            {
                response?.Close();
            }

            await MainThreadInvoker.InvokeAsync(() => 
            {
                apiCall.okCallBack?.Invoke(ResponseParser.GetDefaultOkResponse<T>());
            });

            Debug.Log($"Send resource {apiCall.url}");
        }
        catch (WebException webException)
        {
            Debug.LogError($"A WebException has been caught. (GetResource): " + webException.ToString() + $" Url: {apiCall.url}");
            await MainThreadInvoker.InvokeAsync(() =>
            {
                apiCall.noOkCallBack?.Invoke(ResponseParser.GetWebExceptionResponse<T>(), ResponseParser.BadResponseStatus.WebException);
            });
            RemoveTokenSource(tokenSource);
        }
        catch (Exception exception)
        {
            Debug.LogError($"Exception in an effort (SendResource): " + exception.ToString() + $" Url: {apiCall.url}");
            await MainThreadInvoker.InvokeAsync(() =>
            {
                apiCall.noOkCallBack?.Invoke(ResponseParser.GetWrongBadResponse<T>(), ResponseParser.BadResponseStatus.UnexpectedError);
            });
            RemoveTokenSource(tokenSource);
        }

        RemoveTokenSource(tokenSource);
    }

    /// <summary>
    /// Reads the body the server sent along with an error status. If reading fails, the failure is
    /// logged and the text read so far, initially empty, is returned.
    /// </summary>
    private async Task<string> GetErrorBody(WebException webException)
    {
        string errorResponse = "";
        HttpWebResponse errorResp = (HttpWebResponse)webException.Response;

        try
        {
            using (var errorStream = errorResp.GetResponseStream())
            {
                using (StreamReader reader = new StreamReader(errorStream))
                {
                    errorResponse = await reader.ReadToEndAsync();
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to get error details: " + e.Message);
        }

        Debug.LogError("Error response: " + errorResponse);
        return errorResponse;
    }

    public void Stop()
    {
        TimeChecker.Stop();
    }

    /// <summary>
    /// Coroutine for a staged exit. It notifies listeners, shows the blocker window and waits 1.5
    /// seconds of real time. It then cancels all requests on the static instance, waits 1 second
    /// more and calls Quit. Real-time waits keep running when Time.timeScale is 0.
    /// </summary>
    public static IEnumerator DelayedQuit()
    {
        OnDelayedQuitPressed();

        BlockerWindowController.Show();

        yield return new WaitForSecondsRealtime(1.5f);

        statistics.CancelAllWebRequests();

        yield return new WaitForSecondsRealtime(1f);

        Quit();
    }

    /// <summary>
    /// Equals the 1.5 + 1 seconds that DelayedQuit waits in total.
    /// </summary>
    public const float QUIT_DELAY = 2.5f;

    void UpdateVersionData()
    {
        AppVersion = VersionUtility.GetVersionFromString(Application.version);
    }

    /// <summary>
    /// Runs Awake's singleton check and setup again on demand. BASE_URL and AppVersion are
    /// recomputed from the current settings only on the branches where Awake claims statistics.
    /// </summary>
    public void ManualAwake()
    {
        Awake();
    }
}
